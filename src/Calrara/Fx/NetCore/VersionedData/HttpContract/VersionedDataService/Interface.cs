namespace Calrara.Fx.NetCore.VersionedData.HttpContract.VersionedDataService
{
    /// <summary>
    /// HTTP contract of the versioned data service.
    /// </summary>
    public interface Interface<TVersionedDataType>
    {
    }
}
