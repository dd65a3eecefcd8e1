/*
 * Hooks web-app authentication into two Calrara configuration option interfaces. Both overloads
 * hand the same private callback to the framework's authentication setup and return the options
 * object, so calls can chain.
 */
using Calrara.Fx.HostConfiguration;
using Calrara.Fx.HostConfiguration.ConfiguredImplementations;
using Calrara.Fx.NetCore.HostConfiguration;
using Calrara.Fx.NetCore.WebApp.Services;

namespace Calrara.Fx.HostConfiguration.Extensions
{
    public static class CalraraFxConfigurationOptionsWebAppExtensions
    {
        /// <summary>
        /// Both overloads register CalraraUserTokenProvider as the user token provider through the
        /// matching authentication setup call.
        /// </summary>
        public static ICalraraFxNetCoreRequiredImplementations AddFxNetCoreAuthenticationFromWebApp(this ICalraraFxNetCoreRequiredImplementations options)
            => options.AddFxNetCoreAuthentication(ConfigureFxWebAppAuthenticationDIOptions);

        /// <summary>
        /// Passes null as the second argument of AddFxAuthentication, so only the first callback is
        /// supplied.
        /// </summary>
        public static ICalraraFxEmptyConfigurationOptions AddFxNetCoreAuthenticationFromWebApp(this ICalraraFxEmptyConfigurationOptions options)
            => options.AddFxAuthentication(ConfigureFxWebAppAuthenticationDIOptions, null);

        /// <summary>
        /// Both overloads share this callback, so their registration stays identical.
        /// </summary>
        private static void ConfigureFxWebAppAuthenticationDIOptions(IFxAuthenticationRequiredImplementations options)
        {
            options.AddUserTokenProvider<CalraraUserTokenProvider>();
        }
    }
}
