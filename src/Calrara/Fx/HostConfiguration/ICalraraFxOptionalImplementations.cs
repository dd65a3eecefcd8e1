namespace Calrara.Fx.HostConfiguration
{
    /// <summary>
    /// Optional implementations of the framework's base layer.
    /// </summary>
    public interface ICalraraFxOptionalImplementations
    {
    }
}
