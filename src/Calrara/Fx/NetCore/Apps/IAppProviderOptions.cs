namespace Calrara.Fx.NetCore.Apps
{
    /// <summary>
    /// Options for registering app handlers.
    /// </summary>
    public interface IAppProviderOptions
    {
    }
}
