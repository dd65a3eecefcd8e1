namespace Calrara.Fx.Models.Security
{
    /// <summary>
    /// Context of a permission change, e.g. the business profile or app instance it applies to.
    /// </summary>
    public class PermissionContextParam
    {
    }
}
