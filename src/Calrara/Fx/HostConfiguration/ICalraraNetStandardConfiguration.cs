using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Calrara.Fx.HostConfiguration
{
    /// <summary>
    /// The process-wide configuration object that the configuration builders queue their work on.
    /// </summary>
    public interface ICalraraNetStandardConfiguration
    {
        /// <summary>
        /// Runs the action the first time its call site is reached; later calls from the same call
        /// site do nothing. A call site inside a generic method counts once per type argument.
        /// </summary>
        void RunOneTimeOnly(Action action);

        /// <summary>
        /// Queues a service registration, applied when the host builds its service collection.
        /// </summary>
        void ConfigureServices(Action<IServiceCollection> configureServices);

        /// <summary>
        /// Runs the callback with the final configuration, before the services are built.
        /// </summary>
        void OnFinalConfigurationBuilt(Action<IConfigurationRoot> onFinalConfigurationBuilt);

        /// <summary>
        /// Registers singletons that are created when the application starts.
        /// </summary>
        IStartupSingletonBuilder AddStartupSingleton();
    }
}
