using Microsoft.Extensions.DependencyInjection;
using System;

namespace Calrara.Fx.HostConfiguration
{
    /// <summary>
    /// Base of the configuration classes that add a group of services to the host.
    /// </summary>
    public abstract class CalraraHostConfigurationBase
    {
        protected CalraraHostConfigurationBase(ICalraraNetStandardConfiguration config)
        {
            Config = config;
        }

        protected ICalraraNetStandardConfiguration Config { get; }

        /// <summary>
        /// Queues the registrations on the configuration's service collection.
        /// </summary>
        protected void AddImplementationsInternal(Action<IServiceCollection> addImplementations)
        {
            Config.ConfigureServices(addImplementations);
        }
    }
}
