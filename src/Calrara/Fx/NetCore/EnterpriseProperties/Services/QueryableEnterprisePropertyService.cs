/*
 * Reads and changes queryable-property mappings through QueryableEnterprisePropertyDbContext and
 * checks management rights through the authorization service. Every table access goes through the
 * Mappings property, which first runs SqlResourceDatabase.EnsureTables, so the table exists before
 * any query or insert. After the first run, that check returns at once.
 */
using Calrara.Fx.Models.EnterpriseProperties;
using Calrara.Fx.NetCore.Data;
using Calrara.Fx.NetCore.EnterpriseProperties.Entities;
using Calrara.Fx.Security;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.EnterpriseProperties.Services
{
    /// <summary>
    /// Keeps the mappings in the service's own database; tenant administrators manage them.
    /// </summary>
    internal class QueryableEnterprisePropertyService : IQueryableEnterprisePropertyService
    {
        /// <summary>
        /// The only role that CanManageQueryablePropertiesAsync checks.
        /// </summary>
        private static readonly Guid TenantAdministratorRoleId = new Guid("67daa6ca-168e-458f-96c8-4162b77fc99f");

        private QueryableEnterprisePropertyDbContext Db { get; }
        private ICalraraAuthorizationService AuthorizationService { get; }

        public QueryableEnterprisePropertyService(QueryableEnterprisePropertyDbContext db, ICalraraAuthorizationService authorizationService)
        {
            Db = db;
            AuthorizationService = authorizationService;
        }

        private DbSet<QueryableEnterprisePropertyMapping> Mappings
        {
            get
            {
                SqlResourceDatabase.EnsureTables(Db);
                return Db.QueryableEnterprisePropertyMappings;
            }
        }

        public async ValueTask<IList<QueryableEnterprisePropertyMapping>> GetQueryableEnterprisePropertiesAsync(string tableName)
        {
            return await Mappings.Where(m => m.TableName == tableName).ToListAsync();
        }

        public async ValueTask<QueryableEnterprisePropertyMapping> RemoveQueryableEnterprisePropertyAsync(QueryableEnterprisePropertyMapping property)
        {
            // The key values must follow the HasKey order, TableName then InternalName.
            var existing = await Mappings.FindAsync(property.TableName, property.InternalName);
            if (existing != null)
            {
                Db.Remove(existing);
                await Db.SaveChangesAsync();
            }
            // Null when no such mapping exists; in that case nothing is saved.
            return existing;
        }

        public async ValueTask<IList<QueryableEnterprisePropertyMapping>> AddQueryableEnterprisePropertiesAsync(QueryableEnterprisePropertyMapping[] properties)
        {
            // A pair that is already stored, or that appears twice in the array, breaks the key
            // and makes the add or the save throw.
            Mappings.AddRange(properties);
            await Db.SaveChangesAsync();
            // Returns the caller's own array, whose items the context now tracks.
            return properties;
        }

        /// <summary>
        /// Fails when the mapping table cannot be read.
        /// </summary>
        public async ValueTask IsMappingTableCreatedAsync()
        {
            // Any read will do: it goes through Mappings, so the table gets created, and an
            // unreachable database throws.
            await Mappings.AnyAsync();
        }

        public async ValueTask<IList<EnterprisePropertyDefinition>> GetQueryableEnterprisePropertyDefinitionsAsync(string tableName)
        {
            var mappings = await GetQueryableEnterprisePropertiesAsync(tableName);
            // Only InternalName is filled in on each definition.
            return mappings.Select(m => new EnterprisePropertyDefinition { InternalName = m.InternalName }).ToList();
        }

        public async ValueTask<bool> CanManageQueryablePropertiesAsync()
        {
            var roles = await AuthorizationService.GetAuthorizedRolesAsync(new[] { TenantAdministratorRoleId });
            // A role missing from the result counts as not authorized.
            return roles.TryGetValue(TenantAdministratorRoleId, out var role) && role.IsAuthorized;
        }
    }
}
