using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace Calrara.Fx.NetCore.Repositories.Post
{
    /// <summary>
    /// The posts table of a SQL resource.
    /// </summary>
    internal class PostDbContext : DbContext
    {
        public PostDbContext(DbContextOptions<PostDbContext> options) : base(options)
        {
        }

        public DbSet<PostRecord> Posts { get; set; }
    }

    /// <summary>
    /// A stored post: its key and query columns, and the whole persisted post as JSON.
    /// </summary>
    internal class PostRecord
    {
        [Key]
        public Guid PostId { get; set; }

        public Guid CalraraServiceId { get; set; }

        public Guid PostTypeId { get; set; }

        public Guid TopicId { get; set; }

        public DateTime CreatedAt { get; set; }

        public string Data { get; set; }
    }
}
