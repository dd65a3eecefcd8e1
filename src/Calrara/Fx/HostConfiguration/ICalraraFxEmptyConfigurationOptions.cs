using Calrara.Fx.HostConfiguration.ConfiguredImplementations;
using System;

namespace Calrara.Fx.HostConfiguration
{
    /// <summary>
    /// Pick-and-choose options of the framework's base layer.
    /// </summary>
    public interface ICalraraFxEmptyConfigurationOptions
    {
        ICalraraFxEmptyConfigurationOptions AddFxAuthentication(Action<IFxAuthenticationRequiredImplementations> configureOptions, object optionalImplementations);
    }
}
