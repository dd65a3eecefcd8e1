namespace Calrara.Fx.NetCore.PropertyConversion
{
    /// <summary>
    /// Converts property values with the registered converters.
    /// </summary>
    public interface IPropertyConverterService
    {
    }
}
