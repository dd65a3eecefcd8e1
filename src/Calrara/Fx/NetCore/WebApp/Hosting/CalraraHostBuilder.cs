/*
 * Sets up a generic host that runs an ASP.NET Core web app on Kestrel and hands the caller an
 * ICalraraWebAppConfiguration plus a logger for configuring the Calrara framework. The constructor
 * logs process memory figures once and starts a recurring console report of thread pool state.
 * ConfigureCalraraFx then registers the host, web host, service and configuration callbacks and
 * wraps the builder in a HostBuilderWrapper.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using Microsoft.AspNetCore.Hosting;
using System;
using System.Linq;
using System.IO;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Calrara.Fx.NetCore.HostConfiguration;
using Calrara.Fx.NetCore.WebApp.HostConfiguration;
using Calrara.Fx.NetCore.WebApp.Servicehelpers;
using System.Text;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;

namespace Calrara.Fx.NetCore.WebApp.Hosting
{
    /// <summary>
    /// CalraraHostBuilder.
    /// </summary>
    public class CalraraHostBuilder
    {
        private ILogger<CalraraHostBuilder> Logger;
        /// <summary>
        /// Static, so the timer started by the most recently constructed instance stays referenced
        /// and keeps firing.
        /// </summary>
        private static Timer _timer;
        /// <summary>
        /// Set each time app configuration runs, so it holds the context of the host being built;
        /// null until then.
        /// </summary>
        internal static WebHostBuilderContext WebHostBuilderContext { get; private set; }
        private string[] Args { get; }

        /// <summary>
        /// CTOR.
        /// </summary>
        /// <param name="args"></param>
        public CalraraHostBuilder(string[] args)
        {
            this.Args = args;
            
            using var factory = LoggerFactory.Create(b => b.AddConsole().AddDebug());
            this.Logger = factory.CreateLogger<CalraraHostBuilder>();

            var environmentInfo = new StringBuilder();
            environmentInfo.AppendLine("Environment info:");
            environmentInfo.AppendLine($"Processor count:{System.Environment.ProcessorCount}");
            environmentInfo.AppendLine($"Processor nonepaged memory(bytes):{Process.GetCurrentProcess().NonpagedSystemMemorySize64}");
            environmentInfo.AppendLine($"Processor paged memory(bytes):{Process.GetCurrentProcess().PagedMemorySize64}");
            environmentInfo.AppendLine($"Processor paged system memory(bytes):{Process.GetCurrentProcess().PagedSystemMemorySize64}");
            environmentInfo.AppendLine($"Processor private memory(bytes):{Process.GetCurrentProcess().PrivateMemorySize64}");
            this.Logger.LogInformation(environmentInfo.ToString());

            // First report after 60 seconds, then every 60 seconds, written with Console.WriteLine
            // rather than the logger.
            _timer = new Timer(state =>
            {
                var availableWorker = 0;
                var availableCompletionPort = 0;
                ThreadPool.GetAvailableThreads(out availableWorker, out availableCompletionPort);
                Console.WriteLine("***********************************************************");
                Console.WriteLine(DateTime.Now.ToString());
                Console.WriteLine($"Available worker threads: {availableWorker}");
                Console.WriteLine($"Available async I/O threads: {availableCompletionPort}");
                Console.WriteLine("Pending Work item count: " + ThreadPool.PendingWorkItemCount.ToString() + " ");
                Console.WriteLine($"Thread count: {ThreadPool.ThreadCount}");
            }, null, 60000, 60000);
        }

        /// <summary>
        /// Configures the Calrara Framework.
        /// </summary>
        /// <param name="calraraConfiguration">The Calrara Framework configuration callback.</param>
        /// <returns>A <see cref="HostBuilderWrapper{T}"/></returns>
        public IHostConfigurator ConfigureCalraraFx(Action<ICalraraWebAppConfiguration, ILogger<CalraraHostBuilder>> calraraConfiguration)
        {
            IHostBuilder builder = null;

            try
            {
                // These calls only register callbacks; those passed to ConfigureAppConfiguration,
                // ConfigureServices and ConfigureHostConfiguration run when the host is built, so
                // their exceptions are not caught here.
                builder =
                    Host.CreateDefaultBuilder(this.Args)
                    .UseContentRoot(Directory.GetCurrentDirectory())
                    .ConfigureWebHost(webBuilder =>
                    {
                        webBuilder
                            .UseKestrel((context, serverOptions) =>
                            {
                            })
                            .ConfigureAppConfiguration((ctx, iconfig) =>
                            {
                                WebHostBuilderContext = ctx;
                                // Any argument containing this text forces Production, whatever
                                // value follows: for example, --environment=Development still
                                // yields Production. Args must not be null or Where throws.
                                if (this.Args.Where(p => p.Contains("--environment")).Any())
                                {
                                    Console.WriteLine($"--environment was passed as argument setting environment as production");
                                    ctx.HostingEnvironment.EnvironmentName = "Production";
                                }
                            })
                            .ConfigureCalraraWebAppConfiguration(config =>
                            {
                                // The caller's callback gets this builder's own logger, not one
                                // from the host's container.
                                calraraConfiguration(config, this.Logger);
                            });
                    }).ConfigureServices(services => services.DoCalraraServiceConfigurations())
                    .ConfigureHostConfiguration(cfgBuilder =>
                    {
                        // Command-line values go in first, so any sources DoCalraraConfigurations
                        // adds afterwards override them on matching keys.
                        cfgBuilder.AddCommandLine(this.Args);
                        cfgBuilder.DoCalraraConfigurations();
                    });
            }
            catch (Exception ex)
            {
                // Logged with the constructor's logger, then rethrown unchanged so the caller
                // still sees the failure.
                Logger.LogError(ex, "Configuration exception: " + ex.Message);
                throw;
            }
            // Reached only when no exception was thrown, so builder is non-null here.
            return new HostBuilderWrapper<CalraraHostBuilder>(builder, this.Logger);
        }
    }
}
