namespace Calrara.Fx.Models.Properties
{
    /// <summary>
    /// Converts property values.
    /// </summary>
    public interface IPropertyConverter
    {
    }
}
