/*
 * Entity Framework context over the SQLite database named by the current service's id. It holds
 * the mapping table, keyed by table name and internal name.
 */
using Calrara.Fx.Models.Deployments;
using Calrara.Fx.NetCore.Data;
using Calrara.Fx.NetCore.EnterpriseProperties.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace Calrara.Fx.NetCore.EnterpriseProperties
{
    /// <summary>
    /// The service's own database of queryable property mappings: the setting
    /// ConnectionStrings:{current service id}, read on first use.
    /// </summary>
    internal class QueryableEnterprisePropertyDbContext : DbContext
    {
        private IConfiguration Configuration { get; }
        private ICalraraServiceDefinition CurrentService { get; }

        public QueryableEnterprisePropertyDbContext(IConfiguration configuration, ICalraraServiceDefinition currentService)
        {
            Configuration = configuration;
            CurrentService = currentService;
        }

        public DbSet<QueryableEnterprisePropertyMapping> QueryableEnterprisePropertyMappings { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // OnConfiguring runs when the context is first used, so a missing ConnectionStrings
            // setting throws then, not at construction.
            optionsBuilder.UseSqlite(SqlResourceDatabase.GetConnectionString(Configuration, CurrentService.Id));
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Composite key in this order: FindAsync callers pass TableName then InternalName, and
            // a repeated pair cannot be stored.
            modelBuilder.Entity<QueryableEnterprisePropertyMapping>().HasKey(m => new { m.TableName, m.InternalName });
        }
    }
}
