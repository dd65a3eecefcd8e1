namespace Calrara.Fx.Models.EnterpriseProperties
{
    /// <summary>
    /// Definition of an enterprise property.
    /// </summary>
    public class EnterprisePropertyDefinition
    {
    }
}
