using System;
using Calrara.Fx.Models.AuditLogs;

namespace Calrara.Fx.Models.Security.AuditLogs
{
    /// <summary>
    /// Audit log context of a permission change on an app instance.
    /// </summary>
    public class AppInstanceAuditLogContext : AuditLogContext
    {
        /// <summary>
        /// Id of the changed role.
        /// </summary>
        public Guid RoleId { get; set; }

        /// <summary>
        /// Id of the app instance.
        /// </summary>
        public Guid AppInstanceId { get; set; }
    }
}
