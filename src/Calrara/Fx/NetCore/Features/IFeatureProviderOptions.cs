namespace Calrara.Fx.NetCore.Features
{
    /// <summary>
    /// Options for registering feature handlers.
    /// </summary>
    public interface IFeatureProviderOptions
    {
    }
}
