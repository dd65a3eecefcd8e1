/*
 * Declares one method that takes a callback over the optional implementations and returns TReturn
 * for chaining.
 */
namespace Calrara.Fx.NetCore.WebApp.HostConfiguration
{
  public interface ICalraraFxWebAppOptionalOptionsProvider<TReturn>
  {
    TReturn ConfigureCalraraFxWebApp(System.Action<ICalraraFxWebAppOptionalImplementations> optionalImplementations);
  }
}
