using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calrara.Fx.Models.Security;

namespace Calrara.Fx.Security
{
    /// <summary>
    /// Reads roles and permissions.
    /// </summary>
    public interface IPermissionStore
    {
        /// <summary>
        /// Gets the roles with the ids.
        /// </summary>
        ValueTask<IList<CalraraRole>> GetRolesByIdsAsync(Guid[] roleIds);

        /// <summary>
        /// Refreshes the session's permission cache with the updates of a permission change.
        /// </summary>
        ValueTask EnsureLatestCacheInSession(object updates);
    }
}
