using System;

namespace Calrara.Fx.HostConfiguration
{
    /// <summary>
    /// Registers a singleton that is created once the application starts, not on first use.
    /// </summary>
    public interface IStartupSingletonBuilder
    {
        void For<TService>(Func<IServiceProvider, TService> implementationFactory) where TService : class;
    }
}
