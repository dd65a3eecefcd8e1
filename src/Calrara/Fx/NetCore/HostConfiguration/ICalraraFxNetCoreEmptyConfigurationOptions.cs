namespace Calrara.Fx.NetCore.HostConfiguration
{
    /// <summary>
    /// Pick-and-choose options of the .NET Core layer; nothing is added by default.
    /// </summary>
    public interface ICalraraFxNetCoreEmptyConfigurationOptions
    {
    }
}
