using Calrara.Fx.Models.VersionedData;
using Microsoft.EntityFrameworkCore;

namespace Calrara.Fx.NetCore.VersionedData
{
    /// <summary>
    /// The SQLite table of versions; one context type per data type, so each has its own database.
    /// </summary>
    internal class VersionedDataDbContext<TVersionedDataType> : DbContext
    {
        public VersionedDataDbContext(DbContextOptions<VersionedDataDbContext<TVersionedDataType>> options) : base(options)
        {
        }

        public DbSet<VersionedDataRow> VersionedData { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<VersionedDataRow>(row =>
            {
                row.HasKey(r => r.VersionId);
                row.HasIndex(r => new { r.DataTypeId, r.Id });
            });
        }
    }

    /// <summary>
    /// One stored version: its information and its data as JSON.
    /// </summary>
    internal class VersionedDataRow : VersionInformation
    {
        public string Data { get; set; }
    }
}
