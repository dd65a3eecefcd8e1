using System.Collections.Generic;

namespace Calrara.Fx.Models.Security
{
    /// <summary>
    /// Permission settings together with the context they apply to.
    /// </summary>
    public class RolePermissionSettingWithContextParam
    {
        /// <summary>
        /// The settings.
        /// </summary>
        public List<RolePermissionSetting> PermissionSettings { get; set; }

        /// <summary>
        /// The context the settings apply to.
        /// </summary>
        public PermissionContextParam PermissionContextParam { get; set; }
    }
}
