namespace Calrara.Fx.FileStorage.HttpContract.FileStorageService
{
    /// <summary>
    /// HTTP contract of the file storage service.
    /// </summary>
    public interface Interface<TFileMetadataType>
    {
    }
}
