using Microsoft.Extensions.DependencyInjection;
using Calrara.Fx.HostConfiguration;
using Calrara.Fx.NetCore.WebApp.Security;
using System;

namespace Calrara.Fx.NetCore.WebApp.HostConfiguration.ConfiguredImplementations
{
    /// <summary>
    /// Additional configuration used by the host configuration builders
    /// </summary>
    internal class AuthenticationConfiguration : CalraraHostConfigurationBase
    {
        /// <summary>
        /// The constructor for the configuration
        /// </summary>
        /// <param name="config">the configuration object</param>
        public AuthenticationConfiguration(ICalraraWebAppConfiguration config) : base(config)
        { }

        /// <summary>
        /// Registers the CalraraTokenCookie scheme as the default authentication scheme.
        /// </summary>
        /// <param name="configureOptions">The delegate to configure the authentication options</param>
        public void AddImplementations(Action<CalraraAuthenticationOptions> configureOptions = null)
        {
            AddImplementationsInternal(services =>
            {
                Config.RunOneTimeOnly(() =>
                {
                    services.AddAuthentication(CalraraAuthenticationDefaults.CalraraTokenCookie)
                        .AddCalraraAuthentication(configureOptions);
                });
            });
        }
    }
}
