namespace Calrara.Fx.Models.Properties
{
    /// <summary>
    /// Base of property values.
    /// </summary>
    public class PropertyValue
    {
    }
}
