namespace Calrara.Fx.Models.FileStorage
{
    /// <summary>
    /// A stored file with its metadata.
    /// </summary>
    public interface IPersistedFile<TFileMetadataType> where TFileMetadataType : FileMetadata
    {
        /// <summary>
        /// Metadata of the file.
        /// </summary>
        TFileMetadataType Metadata { get; }
    }
}
