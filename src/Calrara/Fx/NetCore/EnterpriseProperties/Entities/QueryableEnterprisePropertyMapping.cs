namespace Calrara.Fx.NetCore.EnterpriseProperties.Entities
{
    /// <summary>
    /// Maps an enterprise property to a queryable column.
    /// </summary>
    public class QueryableEnterprisePropertyMapping
    {
    }
}
