using System;
using Calrara.Fx.Models.AuditLogs;

namespace Calrara.Fx.Models.Security.AuditLogs
{
    /// <summary>
    /// Audit log context of a role permission change.
    /// </summary>
    public class PermissionAuditLogContext : AuditLogContext
    {
        /// <summary>
        /// Id of the changed role.
        /// </summary>
        public Guid RoleId { get; set; }
    }
}
