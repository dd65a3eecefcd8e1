using Calrara.Fx.Models.Deployments;

namespace Calrara.Fx.Tenant
{
    /// <summary>
    /// The Calrara services of the tenant.
    /// </summary>
    public interface ICalraraServices
    {
        /// <summary>
        /// The currently running service.
        /// </summary>
        ICalraraServiceDefinition Current { get; }
    }
}
