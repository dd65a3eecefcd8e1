using System;
using System.Collections.Generic;
using Calrara.Fx.Models.AuditLogs;

namespace Calrara.Fx.Models.Security
{
    /// <summary>
    /// Permission setting of one role.
    /// </summary>
    public class RolePermissionSetting
    {
        /// <summary>
        /// Id of the role.
        /// </summary>
        public Guid RoleId { get; set; }

        /// <summary>
        /// Identities that hold the role after the change; null leaves them as they are.
        /// </summary>
        public List<string> Members { get; set; }

        /// <summary>
        /// Audit log information for the change.
        /// </summary>
        public AuditLogUpdateInfo AuditLogUpdateInfo { get; set; }
    }
}
