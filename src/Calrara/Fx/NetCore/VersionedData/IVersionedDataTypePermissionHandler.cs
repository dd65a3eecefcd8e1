namespace Calrara.Fx.NetCore.VersionedData
{
    /// <summary>
    /// Decides permissions on versioned data of one type.
    /// </summary>
    public interface IVersionedDataTypePermissionHandler<TVersionedDataType>
    {
    }
}
