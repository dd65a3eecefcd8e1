/*
 * Builds the Calrara web-app layer on top of an existing configuration object and adds Content
 * Security Policy support. Each public entry point wraps the caller's configuration in
 * CalraraFxNetCoreWebAppConfiguration and lets the caller's delegate adjust it. It then runs
 * either the default or the empty configuration set. The internal CSP method builds its options
 * once, then registers a middleware both as a service and in the request pipeline.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Calrara.Fx.HostConfiguration;
using Calrara.Fx.NetCore.WebApp.HostConfiguration;
using Calrara.Fx.NetCore.WebApp.Middlewares;
using Calrara.Fx.NetCore.WebApp.Security;

namespace Calrara.Fx.HostConfiguration.Extensions
{
    public static class ICalraraWebAppConfigurationExtensions
    {
        /// <summary>
        /// The cast to ICalraraWebAppConfiguration throws when T does not also implement it.
        /// Optional implementations are applied before the defaults, so DoDefaultConfigurations
        /// sees what the caller chose.
        /// </summary>
        public static T AddCalraraFxWebApp<T>(
            this T calraraNetStandardConfiguration,
            Action<ICalraraFxWebAppOptionalImplementations> optionalImplementations = null)
            where T : ICalraraNetStandardConfiguration
        {
            var calraraFxWebAppConfiguration = new CalraraFxNetCoreWebAppConfiguration((ICalraraWebAppConfiguration)calraraNetStandardConfiguration);

            if (optionalImplementations is not null)
            {
                optionalImplementations(calraraFxWebAppConfiguration);
            }

            calraraFxWebAppConfiguration.DoDefaultConfigurations();

            // Returns the original argument, not the wrapper, so chained calls keep the caller's
            // type T.
            return calraraNetStandardConfiguration;
        }

        /// <summary>
        /// Same flow as AddCalraraFxWebApp, except it finishes with DoEmptyConfigurations instead
        /// of the default set.
        /// </summary>
        public static T AddCalraraFxWebAppWithEmptyOptions<T>(
            this T calraraNetStandardConfiguration,
            Action<ICalraraFxWebAppEmptyConfigurationOptions> configureOptions)
            where T : ICalraraNetStandardConfiguration
        {
            var calraraFxWebAppConfiguration = new CalraraFxNetCoreWebAppConfiguration((ICalraraWebAppConfiguration)calraraNetStandardConfiguration);

            if (configureOptions is not null)
            {
                configureOptions(calraraFxWebAppConfiguration);
            }

            // Runs even when configureOptions is null, so that case applies the empty
            // configuration with no caller changes.
            calraraFxWebAppConfiguration.DoEmptyConfigurations();

            return calraraNetStandardConfiguration;
        }

        internal static T UseContentSecurityPolicy<T>(this T calraraWebAppConfiguration, Action<ContentSecurityPolicyOptionsBuilder> builder)  where T : ICalraraWebAppConfiguration
        {
            var builderInstance = new ContentSecurityPolicyOptionsBuilder();
            // The delegate runs once, immediately, so a null builder throws here before anything
            // is registered.
            builder(builderInstance);
            // The service factory below captures this object once, so every scope's middleware
            // gets the same options instance.
            ContentSecurityPolicyOptions options = builderInstance.Build();

            calraraWebAppConfiguration.ConfigureServices(services =>
            {
                services.AddScoped(sp => new ContentSecurityPolicyMiddleware(options));
            });

            // Registering the service alone does not put the middleware in the request path; this
            // adds it when the application is configured.
            calraraWebAppConfiguration.ConfigureApplication((ctx, app) =>
            {
                app.UseMiddleware<ContentSecurityPolicyMiddleware>();
            });

            return calraraWebAppConfiguration;
        }
    }
}
