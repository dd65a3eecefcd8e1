using Calrara.Fx.Models.Deployments;
using System;

namespace Calrara.Fx.Tenant
{
    /// <summary>
    /// The platform services as this service sees them; Current is this service.
    /// </summary>
    internal class CalraraServices : ICalraraServices
    {
        public CalraraServices(ICalraraServiceDefinition current)
        {
            Current = current;
        }

        public ICalraraServiceDefinition Current { get; }
    }

    /// <summary>
    /// A service known by its id.
    /// </summary>
    internal class CalraraServiceDefinition : ICalraraServiceDefinition
    {
        public CalraraServiceDefinition(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        /// <summary>
        /// The id that the service-id environment variable gives, or an empty id.
        /// </summary>
        internal static CalraraServiceDefinition FromEnvironment()
        {
            Guid.TryParse(Environment.GetEnvironmentVariable(SharedConstants.EnvironmentVariables.CalraraServiceInfo.ServiceId.EnvironmentVariableName), out var id);
            return new CalraraServiceDefinition(id);
        }
    }
}
