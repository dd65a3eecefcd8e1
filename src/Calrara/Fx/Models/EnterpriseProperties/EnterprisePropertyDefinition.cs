namespace Calrara.Fx.Models.EnterpriseProperties
{
    /// <summary>
    /// Definition of an enterprise property.
    /// </summary>
    public class EnterprisePropertyDefinition
    {
        /// <summary>
        /// Internal name of the property.
        /// </summary>
        public string InternalName { get; set; }
    }
}
