namespace Calrara.Fx.NetCore.EnterpriseProperties
{
    /// <summary>
    /// The options AddEnterprisePropertyFieldProvider hands to the caller and registers.
    /// </summary>
    internal class EnterprisePropertyFieldProviderOptions : IEnterprisePropertyFieldProviderOptions
    {
    }
}
