using Calrara.Fx.HostConfiguration;
using System;

namespace Calrara.Fx.NetCore.HostConfiguration.Extensions
{
    public static class CalraraFxNetCoreConfigurationExtensions
    {
        /// <summary>
        /// Adds the .NET Core layer with its default services, then the caller's choices.
        /// </summary>
        public static T AddCalraraFxNetCore<T>(this T configuration, Action<ICalraraFxNetCoreRequiredImplementations> configureOptions, Action<ICalraraFxNetCoreOptionalImplementations> configureOptionalOptions = null) where T : ICalraraNetStandardConfiguration
        {
            var netCoreConfiguration = new CalraraFxNetCoreConfiguration(configuration);
            netCoreConfiguration.AddDefaults();
            configureOptions?.Invoke(netCoreConfiguration);
            configureOptionalOptions?.Invoke(netCoreConfiguration);
            return configuration;
        }

        /// <summary>
        /// Adds only what the caller chooses; no default service is registered.
        /// </summary>
        public static T AddCalraraFxNetCoreWithEmptyOptions<T>(this T configuration, Action<ICalraraFxNetCoreEmptyConfigurationOptions> configureOptions) where T : ICalraraNetStandardConfiguration
        {
            configureOptions?.Invoke(new CalraraFxNetCoreConfiguration(configuration));
            return configuration;
        }
    }
}
