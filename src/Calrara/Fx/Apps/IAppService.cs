using System;
using System.Threading.Tasks;
using Calrara.Fx.Models.Apps;

namespace Calrara.Fx.Apps
{
    /// <summary>
    /// Reads app instances.
    /// </summary>
    public interface IAppService
    {
        /// <summary>
        /// Gets an app instance by id, or null.
        /// </summary>
        ValueTask<AppInstance> GetAppInstanceByIdAsync(Guid appInstanceId);
    }
}
