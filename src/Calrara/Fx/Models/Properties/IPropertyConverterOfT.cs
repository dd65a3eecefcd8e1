namespace Calrara.Fx.Models.Properties
{
    /// <summary>
    /// Converts values of one property definition type.
    /// </summary>
    public interface IPropertyConverter<TPropertyDefinition, TPropertyValue> : IPropertyConverter
    {
    }
}
