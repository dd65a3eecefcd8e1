using Calrara.Fx.HostConfiguration;

namespace Calrara.Fx.NetCore.WebApp.HostConfiguration
{
    /// <summary>
    /// The configuration of a Calrara web app: services, MVC and the application pipeline.
    /// </summary>
    public interface ICalraraWebAppConfiguration : ICalraraNetStandardConfiguration
    {
    }
}
