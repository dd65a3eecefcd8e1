namespace Calrara.Fx.NetCore.EnterpriseProperties.Entities
{
    /// <summary>
    /// Maps an enterprise property to a queryable column.
    /// </summary>
    public class QueryableEnterprisePropertyMapping
    {
        /// <summary>
        /// The table whose rows the property is queried on.
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// Internal name of the enterprise property.
        /// </summary>
        public string InternalName { get; set; }
    }
}
