using System.Threading.Tasks;
using Calrara.Fx.Models.Security;

namespace Calrara.Fx.Security
{
    /// <summary>
    /// Starts permission changes made by the current identity.
    /// </summary>
    public interface IPermissionStoreChangedHelperForCurrentIdentity
    {
        /// <summary>
        /// Checks authorization and prepares the update of the settings.
        /// </summary>
        ValueTask<IPermissionStoreUpdateContext> InitUpdateAsync(RolePermissionSettingWithContextParam permissionSettingsWithContext);
    }
}
