namespace Calrara.Fx.Models.Properties
{
    /// <summary>
    /// Base of property definitions with a given value type.
    /// </summary>
    public class PropertyDefinition<TPropertyValue>
    {
    }
}
