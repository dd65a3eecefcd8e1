using Newtonsoft.Json;

namespace Calrara.Fx.Models.FileStorage
{
    /// <summary>
    /// A stored file with its metadata.
    /// </summary>
    [JsonConverter(typeof(PersistedFileConverter))]
    public interface IPersistedFile<TFileMetadataType> where TFileMetadataType : FileMetadata
    {
        /// <summary>
        /// Metadata of the file.
        /// </summary>
        TFileMetadataType Metadata { get; }
    }
}
