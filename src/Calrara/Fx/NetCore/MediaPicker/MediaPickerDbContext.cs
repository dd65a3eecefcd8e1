using Microsoft.EntityFrameworkCore;
using System;

namespace Calrara.Fx.NetCore.MediaPicker
{
    /// <summary>
    /// The media picker's image records in the service's SQLite database.
    /// </summary>
    internal class MediaPickerDbContext : DbContext
    {
        public MediaPickerDbContext(DbContextOptions<MediaPickerDbContext> options) : base(options)
        {
        }

        public DbSet<MediaPickerImageRecord> Images { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<MediaPickerImageRecord>().ToTable("MediaPickerImages");
        }
    }

    /// <summary>
    /// One image: its numbered id, owning service, and the stored information and metadata as JSON.
    /// </summary>
    internal class MediaPickerImageRecord
    {
        public int Id { get; set; }

        public Guid CalraraServiceId { get; set; }

        public string Information { get; set; }

        public string Metadata { get; set; }
    }
}
