using Calrara.Fx.HostConfiguration.Extensions;
using Calrara.Fx.NetCore.HostConfiguration;
using Calrara.Fx.NetCore.WebApp.Hosting;
using Calrara.Fx.Stubs;

namespace Calrara.Fx.Example
{
    /// <summary>
    /// The shortest Calrara web app: the full default configuration, plus the stand-ins for the
    /// platform's remote services.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            CreateHost(args).Run();
        }

        public static IHostConfigurator CreateHost(string[] args)
        {
            return new CalraraHostBuilder(args).ConfigureCalraraFx((config, logger) =>
            {
                config.ConfigureServices(services => services.AddCalraraStandIns());
                config.AddCalraraFxWebApp();
            });
        }
    }
}
