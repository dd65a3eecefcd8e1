using System.IO;
using System.Threading.Tasks;
using Calrara.Fx.Models.FileStorage;

namespace Calrara.Fx.NetCore.FileStorage
{
    /// <summary>
    /// Stores files of one metadata type.
    /// </summary>
    public interface IFileStorageProvider<TFileMetadataType> where TFileMetadataType : FileMetadata
    {
        /// <summary>
        /// Stores the content of a new or updated file and returns the storage folder path it is kept in.
        /// </summary>
        ValueTask<string> StoreAsync(PersistedFile<TFileMetadataType> file, Stream content);

        ValueTask<Stream> ReadAsync(PersistedFile<TFileMetadataType> file);

        ValueTask DeleteAsync(PersistedFile<TFileMetadataType> file);

        /// <summary>
        /// Moves the content of a file to another storage folder.
        /// </summary>
        ValueTask MoveAsync(PersistedFile<TFileMetadataType> file, string targetStorageFolderPath);
    }
}
