namespace Calrara.Fx.Models.VersionedData
{
    /// <summary>
    /// One version of versioned data.
    /// </summary>
    public interface IVersionedData<TVersionedDataType>
    {
    }
}
