using System;

namespace Calrara.Fx.HostConfiguration
{
    /// <summary>
    /// Gives access to the optional implementations of the framework's base layer.
    /// </summary>
    public interface ICalraraFxOptionalOptionsProvider<TReturn>
    {
        TReturn ConfigureCalraraFx(Action<ICalraraFxOptionalImplementations> configureOptions);
    }
}
