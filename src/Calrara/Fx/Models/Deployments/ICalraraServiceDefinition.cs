using System;

namespace Calrara.Fx.Models.Deployments
{
    /// <summary>
    /// Definition of a Calrara service.
    /// </summary>
    public interface ICalraraServiceDefinition
    {
        /// <summary>
        /// Id of the service.
        /// </summary>
        Guid Id { get; }
    }
}
