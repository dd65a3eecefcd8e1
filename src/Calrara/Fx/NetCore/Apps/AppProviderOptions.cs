namespace Calrara.Fx.NetCore.Apps
{
    /// <summary>
    /// The options AddAppHandlers hands to the caller and registers.
    /// </summary>
    internal class AppProviderOptions : IAppProviderOptions
    {
    }
}
