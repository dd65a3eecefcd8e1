using Calrara.Fx.HostConfiguration.ConfiguredImplementations;
using System;

namespace Calrara.Fx.NetCore.HostConfiguration
{
    /// <summary>
    /// The implementations every .NET Core host of the framework must choose.
    /// </summary>
    public interface ICalraraFxNetCoreRequiredImplementations
    {
        ICalraraFxNetCoreRequiredImplementations AddFxNetCoreAuthentication(Action<IFxAuthenticationRequiredImplementations> configureOptions);
    }
}
