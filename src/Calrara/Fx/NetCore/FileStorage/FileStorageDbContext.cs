using Calrara.Fx.Models.FileStorage;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Calrara.Fx.NetCore.FileStorage
{
    /// <summary>
    /// The file records of one metadata type, in the table shared by all types; the metadata is kept as JSON.
    /// </summary>
    internal class FileStorageDbContext<TFileMetadataType> : DbContext where TFileMetadataType : FileMetadata
    {
        public FileStorageDbContext(DbContextOptions<FileStorageDbContext<TFileMetadataType>> options) : base(options)
        {
        }

        public DbSet<PersistedFile<TFileMetadataType>> Files { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            var file = modelBuilder.Entity<PersistedFile<TFileMetadataType>>();
            file.ToTable("FileStorageFiles").HasKey(f => f.FileId);
            file.Property(f => f.Metadata).HasConversion(m => JsonConvert.SerializeObject(m), json => JsonConvert.DeserializeObject<TFileMetadataType>(json));
        }
    }
}
