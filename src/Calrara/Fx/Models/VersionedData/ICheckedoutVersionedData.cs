namespace Calrara.Fx.Models.VersionedData
{
    /// <summary>
    /// A version that is checked out for editing.
    /// </summary>
    public interface ICheckedoutVersionedData<TVersionedDataType>
    {
    }
}
