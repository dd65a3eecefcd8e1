namespace Calrara.Fx.NetCore.FileStorage
{
    /// <summary>
    /// Stores files of one metadata type.
    /// </summary>
    public interface IFileStorageProvider<TFileMetadataType>
    {
    }
}
