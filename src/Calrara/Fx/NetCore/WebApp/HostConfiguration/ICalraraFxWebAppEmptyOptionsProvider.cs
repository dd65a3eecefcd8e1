/*
 * Declares two setup entry points returning TReturn: one takes optional implementations, the other
 * a callback that picks configuration parts individually.
 */
using System;

namespace Calrara.Fx.NetCore.WebApp.HostConfiguration
{
  public interface ICalraraFxWebAppEmptyOptionsProvider<TReturn>
  {
    TReturn AddCalraraFxWebApp(Action<ICalraraFxWebAppOptionalImplementations> optionalImplementations = null);

    TReturn AddCalraraFxWebAppWithEmptyOptions(Action<ICalraraFxWebAppEmptyConfigurationOptions> configureOptions);
  }
}
