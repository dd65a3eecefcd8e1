using Calrara.Fx.Models.Hosting;

namespace Calrara.Fx.NetCore.Hosting
{
    /// <summary>
    /// The environment the service runs in.
    /// </summary>
    public interface ICalraraHostingEnvironment
    {
        /// <summary>
        /// The current environment.
        /// </summary>
        CalraraHostingEnvironments Environment { get; }
    }
}
