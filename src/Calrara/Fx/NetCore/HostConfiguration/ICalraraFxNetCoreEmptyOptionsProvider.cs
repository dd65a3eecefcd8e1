using System;

namespace Calrara.Fx.NetCore.HostConfiguration
{
    /// <summary>
    /// Adds the .NET Core layer, with its defaults or with empty options.
    /// </summary>
    public interface ICalraraFxNetCoreEmptyOptionsProvider<TReturn>
    {
        TReturn AddCalraraFxNetCore(Action<ICalraraFxNetCoreRequiredImplementations> configureOptions, Action<ICalraraFxNetCoreOptionalImplementations> configureOptionalOptions = null);

        TReturn AddCalraraFxNetCoreWithEmptyOptions(Action<ICalraraFxNetCoreEmptyConfigurationOptions> configureOptions);
    }
}
