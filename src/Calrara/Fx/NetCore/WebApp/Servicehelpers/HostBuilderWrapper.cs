/*
 * Builds the host from the wrapped builder, logging any build exception before rethrowing it, and
 * can also build and run the host in one call.
 */
using Calrara.Fx.NetCore.HostConfiguration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;

namespace Calrara.Fx.NetCore.WebApp.Servicehelpers
{
    /// <summary>
    /// Wraps the configured host builder; building logs and rethrows any failure.
    /// </summary>
    public class HostBuilderWrapper<T> : IHostConfigurator
    {
        private IHostBuilder HostBuilder { get; }
        private ILogger<T> Logger { get; }

        public HostBuilderWrapper(IHostBuilder hostBuilder, ILogger<T> logger)
        {
            HostBuilder = hostBuilder;
            Logger = logger;
        }

        public IHost Build()
        {
            try
            {
                return HostBuilder.Build();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to build the host: " + ex.Message);
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        public void Run()
        {
            // Run calls Build itself and then blocks until the host shuts down.
            Build().Run();
        }
    }
}
