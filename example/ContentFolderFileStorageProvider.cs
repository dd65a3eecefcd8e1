/*
 * Keeps file content on disk below the content root's "files" folder, at {storage
 * folder}/{FileId}. StoreAsync picks and creates the folder and returns the one it used. Reads,
 * deletes and moves find the content through the file's StorageFolderPath. Every folder passes
 * through FolderPath, which refuses paths that resolve outside the store.
 */
using Calrara.Fx.Models.FileStorage;
using Calrara.Fx.NetCore.FileStorage;

namespace Calrara.Fx.Example
{
    /// <summary>
    /// Keeps the content of the example's files under the content root's folder "files", one file
    /// named by its id in its storage folder.
    /// </summary>
    public class ContentFolderFileStorageProvider : IFileStorageProvider<DocumentMetadata>
    {
        private readonly string _root;

        public ContentFolderFileStorageProvider(IHostEnvironment environment)
        {
            _root = Path.GetFullPath(Path.Combine(environment.ContentRootPath, "files"));
        }

        public async ValueTask<string> StoreAsync(PersistedFile<DocumentMetadata> file, Stream content)
        {
            // A set StorageFolderPath wins, then a non-blank Metadata.Folder, else "documents".
            // For example, a null path and a Folder of " " store the content at
            // files/documents/{FileId}.
            var folder = file.StorageFolderPath ?? (string.IsNullOrWhiteSpace(file.Metadata.Folder) ? "documents" : file.Metadata.Folder);
            Directory.CreateDirectory(FolderPath(folder));
            using (var target = File.Create(Path.Combine(FolderPath(folder), file.FileId)))
                await content.CopyToAsync(target);
            return folder;
        }

        public ValueTask<Stream> ReadAsync(PersistedFile<DocumentMetadata> file)
        {
            // The stream is returned open, so the caller must dispose it.
            return ValueTask.FromResult<Stream>(File.OpenRead(ContentPath(file)));
        }

        public ValueTask DeleteAsync(PersistedFile<DocumentMetadata> file)
        {
            File.Delete(ContentPath(file));
            return ValueTask.CompletedTask;
        }

        public ValueTask MoveAsync(PersistedFile<DocumentMetadata> file, string targetStorageFolderPath)
        {
            Directory.CreateDirectory(FolderPath(targetStorageFolderPath));
            // StorageFolderPath still names the old folder here, so the content is found where it
            // is now. File.Move throws if the target file already exists.
            File.Move(ContentPath(file), Path.Combine(FolderPath(targetStorageFolderPath), file.FileId));
            return ValueTask.CompletedTask;
        }

        private string ContentPath(PersistedFile<DocumentMetadata> file)
        {
            return Path.Combine(FolderPath(file.StorageFolderPath), file.FileId);
        }

        /// <summary>
        /// Folder paths come from callers, so one that leaves the "files" folder is refused.
        /// </summary>
        private string FolderPath(string folder)
        {
            var path = Path.GetFullPath(Path.Combine(_root, folder));
            // Appending the separator to _root also refuses the root itself and sibling folders.
            // With _root /app/files, "../secrets" resolves to /app/secrets and "" resolves to
            // /app/files, and both throw.
            if (!path.StartsWith(_root + Path.DirectorySeparatorChar))
                throw new ArgumentException($"The storage folder {folder} is outside the file store");
            return path;
        }
    }
}
