/*
 * Registers SessionCacheStateMiddleware as a scoped service and adds it to the application
 * pipeline through ConfigureApplication. Both steps run inside Config.RunOneTimeOnly within the
 * AddImplementationsInternal callback.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Calrara.Fx.Caching;
using Calrara.Fx.HostConfiguration;
using Calrara.Fx.Models.ApplicationInsights;
using Calrara.Fx.NetCore.WebApp.ApplicationInsights;
using Calrara.Fx.NetCore.WebApp.Middlewares;
using Calrara.Fx.NetCore.WebApp.Services;

namespace Calrara.Fx.NetCore.WebApp.HostConfiguration.ConfiguredImplementations
{
    /// <summary>
    /// Additional configuration used by the host configuration builders
    /// </summary>
    internal class SessionCacheStateConfiguration : CalraraHostConfigurationBase
    {
        /// <summary>
        /// The constructor for the configuration
        /// </summary>
        /// <param name="config"></param>
        public SessionCacheStateConfiguration(ICalraraWebAppConfiguration config) : base(config)
        { }


        /// <summary>
        /// Used to configure the services to use the <see cref="SessionCacheStateConfiguration"/>
        /// </summary>
        public void AddImplementations()
        {
            AddImplementationsInternal(services =>
            {
                Config.RunOneTimeOnly(() =>
                {
                    AddOwnServices(services);
                });
            });
        }

        private void AddOwnServices(IServiceCollection services)
        {
            // UseMiddleware below needs this type to be resolvable, and the scoped lifetime gives
            // one instance per request scope.
            services.AddScoped<SessionCacheStateMiddleware>();
            ConfigureWebApp();

        }


        private void ConfigureWebApp()
        {
            var webConfig = (ICalraraWebAppConfiguration)Config;

            // Pipeline order follows the order of the UseMiddleware calls. Where this delegate
            // runs relative to other ConfigureApplication delegates decides which middleware sees
            // the request first.
            webConfig.ConfigureApplication((ctx, app) =>
            {
                app.UseMiddleware<SessionCacheStateMiddleware>();
            });
        }
    }
}
