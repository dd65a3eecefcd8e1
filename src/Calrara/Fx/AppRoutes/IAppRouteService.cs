using System;
using System.Threading.Tasks;
using Calrara.Fx.Models.Apps;

namespace Calrara.Fx.AppRoutes
{
    /// <summary>
    /// Looks up registered app routes.
    /// </summary>
    public interface IAppRouteService
    {
        /// <summary>
        /// Gets the route registered for a path, or null.
        /// </summary>
        ValueTask<AppRoute> GetByPathAsync(string path);

        /// <summary>
        /// Gets the route of an app instance, or null.
        /// </summary>
        ValueTask<AppRoute> GetByAppInstanceIdAsync(Guid appInstanceId);
    }
}
