using System.IO;
using System.Threading.Tasks;
using Calrara.Fx.Models.FileStorage;

namespace Calrara.Fx.NetCore.FileStorage
{
    /// <summary>
    /// Reads and writes files of one metadata type.
    /// </summary>
    public interface IFileStorageService<TFileMetadataType> where TFileMetadataType : FileMetadata
    {
        /// <summary>
        /// Gets a stored file.
        /// </summary>
        ValueTask<IPersistedFile<TFileMetadataType>> GetAsync(FileReference fileReference);

        /// <summary>
        /// Updates the metadata of a stored file.
        /// </summary>
        ValueTask<IPersistedFile<TFileMetadataType>> UpdateAsync(IPersistedFile<TFileMetadataType> fileToUpdate);

        /// <summary>
        /// Updates a stored file and its content.
        /// </summary>
        ValueTask<IPersistedFile<TFileMetadataType>> UpdateAsync(IPersistedFile<TFileMetadataType> fileToUpdate, Stream content);

        /// <summary>
        /// Deletes a stored file and returns it.
        /// </summary>
        ValueTask<IPersistedFile<TFileMetadataType>> DeleteAsync(FileReference fileReference);

        /// <summary>
        /// Stores a new file.
        /// </summary>
        ValueTask<IPersistedFile<TFileMetadataType>> CreateAsync(TFileMetadataType metadata, Stream content);

        /// <summary>
        /// Gets the content of a stored file.
        /// </summary>
        ValueTask<Stream> GetFileAsync(FileReference fileReference);

        /// <summary>
        /// Moves the files of one storage folder to another.
        /// </summary>
        ValueTask MoveFilesAsync(string sourceStorageFolderPath, string targetStorageFolderPath);
    }
}
