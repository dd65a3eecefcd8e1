using Calrara.Fx.NetCore.WebApp.HostConfiguration;
using Calrara.Fx.NetCore.WebApp.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Reflection;

namespace Microsoft.AspNetCore.Hosting
{
    public static class CalraraWebHostBuilderExtensions
    {
        /// <summary>
        /// Runs the caller's configuration against CalraraWebAppConfiguration.Instance, hands it the
        /// final configuration before the services are added, and puts the Calrara application
        /// pipeline in front of the app.
        /// </summary>
        public static IWebHostBuilder ConfigureCalraraWebAppConfiguration(this IWebHostBuilder webHostBuilder, Action<ICalraraWebAppConfiguration> configure)
        {
            webHostBuilder.UseDefaultCalraraHostConfigure();

            configure(CalraraWebAppConfiguration.Instance);

            webHostBuilder.ConfigureServices((ctx, services) =>
                (CalraraWebAppConfiguration.Instance as CalraraWebAppConfiguration)?.InitializeConfiguration((IConfigurationRoot)ctx.Configuration));

            // Configure names this library as the application; the app stays the application, so
            // that its own controllers are found.
            var applicationName = webHostBuilder.GetSetting(WebHostDefaults.ApplicationKey) ?? Assembly.GetEntryAssembly()?.GetName().Name;
            IWebHostBuilderExtensions.Configure(webHostBuilder, (ctx, app) => { });
            webHostBuilder.UseSetting(WebHostDefaults.ApplicationKey, applicationName);

            return webHostBuilder;
        }
    }
}
