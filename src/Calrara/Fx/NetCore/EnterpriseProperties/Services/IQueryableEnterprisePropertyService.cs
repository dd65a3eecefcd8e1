using System.Collections.Generic;
using System.Threading.Tasks;
using Calrara.Fx.Models.EnterpriseProperties;
using Calrara.Fx.NetCore.EnterpriseProperties.Entities;

namespace Calrara.Fx.NetCore.EnterpriseProperties.Services
{
    /// <summary>
    /// Manages queryable enterprise properties.
    /// </summary>
    public interface IQueryableEnterprisePropertyService
    {
        /// <summary>
        /// Gets the queryable properties of a table.
        /// </summary>
        ValueTask<IList<QueryableEnterprisePropertyMapping>> GetQueryableEnterprisePropertiesAsync(string tableName);

        /// <summary>
        /// Removes a queryable property and returns it.
        /// </summary>
        ValueTask<QueryableEnterprisePropertyMapping> RemoveQueryableEnterprisePropertyAsync(QueryableEnterprisePropertyMapping property);

        /// <summary>
        /// Adds queryable properties and returns them.
        /// </summary>
        ValueTask<IList<QueryableEnterprisePropertyMapping>> AddQueryableEnterprisePropertiesAsync(QueryableEnterprisePropertyMapping[] properties);

        /// <summary>
        /// Ensures the mapping table exists.
        /// </summary>
        ValueTask IsMappingTableCreatedAsync();

        /// <summary>
        /// Gets the definitions of the queryable properties of a table.
        /// </summary>
        ValueTask<IList<EnterprisePropertyDefinition>> GetQueryableEnterprisePropertyDefinitionsAsync(string tableName);

        /// <summary>
        /// True when the current user may manage queryable properties.
        /// </summary>
        ValueTask<bool> CanManageQueryablePropertiesAsync();
    }
}
