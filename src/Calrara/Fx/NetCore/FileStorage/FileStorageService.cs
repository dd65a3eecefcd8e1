/*
 * Keeps file records of one metadata type in a SQLite database chosen by a SQL resource id, and
 * leaves the file content to the injected provider. Each public method opens its own short-lived
 * context through OpenDb and disposes it before returning. Lookups go through FindAsync, which
 * throws when no row matches. When content is written, the provider is called before the context
 * saves, so the folder path the provider returns is saved on the record. Rows are filtered by the
 * metadata type's GUID, so each service only reads and changes rows of its own type in the shared
 * table.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Calrara.Fx.Models.FileStorage;
using Calrara.Fx.NetCore.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace Calrara.Fx.NetCore.FileStorage
{
    /// <summary>
    /// Keeps the file records of one metadata type in the SQL resource's database and hands the
    /// content to the provider. The metadata type id is the type's GUID (give it a [Guid]).
    /// </summary>
    internal class FileStorageService<TFileMetadataType> : IFileStorageService<TFileMetadataType> where TFileMetadataType : FileMetadata, new()
    {
        /// <summary>
        /// Written into every new record and required by every lookup. If a type's GUID changes,
        /// rows saved under the old GUID are no longer found.
        /// </summary>
        private static readonly Guid MetadataTypeId = typeof(TFileMetadataType).GUID;
        /// <summary>
        /// A throwaway instance is built once per closed generic type, which the new() constraint
        /// allows. Its service id is stamped on every record that CreateAsync creates.
        /// </summary>
        private static readonly Guid OwnerServiceId = new TFileMetadataType().CalraraServiceId;

        private IFileStorageProvider<TFileMetadataType> Provider { get; }
        private DbContextOptions<FileStorageDbContext<TFileMetadataType>> DbOptions { get; }

        /// <summary>
        /// The options are built once per service instance and reused by every context it opens.
        /// sqlResourceId only selects the connection string.
        /// </summary>
        public FileStorageService(IFileStorageProvider<TFileMetadataType> provider, IConfiguration configuration, Guid sqlResourceId)
        {
            Provider = provider;
            DbOptions = new DbContextOptionsBuilder<FileStorageDbContext<TFileMetadataType>>()
                .UseSqlite(SqlResourceDatabase.GetConnectionString(configuration, sqlResourceId)).Options;
        }

        public async ValueTask<IPersistedFile<TFileMetadataType>> GetAsync(FileReference fileReference)
        {
            // The record is returned after the context is disposed, so changes made to it later
            // are not tracked; they are saved only through UpdateAsync.
            using var db = OpenDb();
            return await FindAsync(db, fileReference);
        }

        public ValueTask<IPersistedFile<TFileMetadataType>> UpdateAsync(IPersistedFile<TFileMetadataType> fileToUpdate)
        {
            // Passing null content means only the metadata is written and the provider is not
            // called.
            return UpdateAsync(fileToUpdate, null);
        }

        public async ValueTask<IPersistedFile<TFileMetadataType>> UpdateAsync(IPersistedFile<TFileMetadataType> fileToUpdate, Stream content)
        {
            // The cast means only PersistedFile instances are accepted; any other IPersistedFile
            // implementation throws InvalidCastException.
            var given = (PersistedFile<TFileMetadataType>)fileToUpdate;
            using var db = OpenDb();
            // The stored row is reloaded by the given ids rather than attaching the given object.
            // Only Metadata, plus the folder path when content is given, is copied over, so other
            // fields changed on the given object are not saved.
            var file = await FindAsync(db, new FileReference(given.FileId, given.MetadataTypeId, given.CalraraServiceId));
            file.Metadata = given.Metadata;
            if (content != null)
                file.StorageFolderPath = await Provider.StoreAsync(file, content);
            await db.SaveChangesAsync();
            return file;
        }

        public async ValueTask<IPersistedFile<TFileMetadataType>> DeleteAsync(FileReference fileReference)
        {
            using var db = OpenDb();
            var file = await FindAsync(db, fileReference);
            // The content is deleted through the provider before the row is removed. If the
            // provider throws, the record stays in the database.
            await Provider.DeleteAsync(file);
            db.Files.Remove(file);
            await db.SaveChangesAsync();
            return file;
        }

        public async ValueTask<IPersistedFile<TFileMetadataType>> CreateAsync(TFileMetadataType metadata, Stream content)
        {
            // The "N" format gives 32 hex digits with no hyphens. FolderPath is still unset when
            // the provider first sees the record.
            var file = new PersistedFile<TFileMetadataType>
            {
                FileId = Guid.NewGuid().ToString("N"),
                MetadataTypeId = MetadataTypeId,
                CalraraServiceId = OwnerServiceId,
                Metadata = metadata
            };
            // The content is stored before any context is opened. The row is only added once the
            // provider has returned the folder path.
            file.StorageFolderPath = await Provider.StoreAsync(file, content);
            using var db = OpenDb();
            db.Files.Add(file);
            await db.SaveChangesAsync();
            return file;
        }

        public async ValueTask<Stream> GetFileAsync(FileReference fileReference)
        {
            using var db = OpenDb();
            return await Provider.ReadAsync(await FindAsync(db, fileReference));
        }

        public async ValueTask MoveFilesAsync(string sourceStorageFolderPath, string targetStorageFolderPath)
        {
            using var db = OpenDb();
            // Matches on this service's metadata type and the exact folder path string. The owner
            // service id is not part of this filter.
            var files = await db.Files.Where(f => f.MetadataTypeId == MetadataTypeId && f.StorageFolderPath == sourceStorageFolderPath).ToListAsync();
            foreach (var file in files)
            {
                // Each file is moved and then saved on its own. If a later move throws, the files
                // handled before it are already recorded at the target and the rest stay at the
                // source.
                await Provider.MoveAsync(file, targetStorageFolderPath);
                file.StorageFolderPath = targetStorageFolderPath;
                await db.SaveChangesAsync();
            }
        }

        private FileStorageDbContext<TFileMetadataType> OpenDb()
        {
            // The caller owns and disposes the returned context. EnsureTables runs on every open,
            // before any query.
            var db = new FileStorageDbContext<TFileMetadataType>(DbOptions);
            SqlResourceDatabase.EnsureTables(db);
            return db;
        }

        private static async Task<PersistedFile<TFileMetadataType>> FindAsync(FileStorageDbContext<TFileMetadataType> db, FileReference reference)
        {
            // The reference's metadata type id must equal this service's type id, or nothing is
            // found even if the row exists. SingleOrDefaultAsync also throws if more than one row
            // matches.
            return await db.Files.SingleOrDefaultAsync(f => f.FileId == reference.FileId && f.MetadataTypeId == MetadataTypeId
                    && f.MetadataTypeId == reference.MetadataTypeId && f.CalraraServiceId == reference.CalraraServiceId)
                ?? throw new InvalidOperationException($"No file {reference.FileId} of metadata type {reference.MetadataTypeId} in service {reference.CalraraServiceId}");
        }
    }
}
