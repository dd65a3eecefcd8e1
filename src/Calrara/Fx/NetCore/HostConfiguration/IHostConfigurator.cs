using Microsoft.Extensions.Hosting;

namespace Calrara.Fx.NetCore.HostConfiguration
{
    /// <summary>
    /// The configured host, ready to be built and run.
    /// </summary>
    public interface IHostConfigurator
    {
        /// <summary>
        /// Builds the host.
        /// </summary>
        IHost Build();

        /// <summary>
        /// Builds the host and runs it until it is shut down.
        /// </summary>
        void Run();
    }
}
