namespace Calrara.Fx.NetCore.EnterpriseProperties
{
    /// <summary>
    /// Options for registering enterprise property field providers.
    /// </summary>
    public interface IEnterprisePropertyFieldProviderOptions
    {
    }
}
