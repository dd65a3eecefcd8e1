namespace Calrara.Fx.Models.VersionedData
{
    /// <summary>
    /// One version with its data, checked out or not.
    /// </summary>
    public class VersionedData<TVersionedDataType> : VersionInformation, ICheckedoutVersionedData<TVersionedDataType>
    {
        public TVersionedDataType Data { get; set; }
    }
}
