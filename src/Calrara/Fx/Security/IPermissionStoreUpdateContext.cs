using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calrara.Fx.Models.Security;

namespace Calrara.Fx.Security
{
    /// <summary>
    /// A prepared permission change.
    /// </summary>
    public interface IPermissionStoreUpdateContext
    {
        /// <summary>
        /// True when the current identity may make the change.
        /// </summary>
        bool IsAuthorized { get; }

        /// <summary>
        /// The settings that will be saved.
        /// </summary>
        RolePermissionSettingWithContextParam PermissionSettingsWithContext { get; }

        /// <summary>
        /// Ids of the roles the change touches.
        /// </summary>
        IList<Guid> RelatedRoleIds { get; }

        /// <summary>
        /// Saves the change and returns the updates for refreshing session caches.
        /// </summary>
        ValueTask<object> UpdateAsync();
    }
}
