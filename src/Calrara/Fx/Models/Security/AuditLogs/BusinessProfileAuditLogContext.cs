using System;
using Calrara.Fx.Models.AuditLogs;

namespace Calrara.Fx.Models.Security.AuditLogs
{
    /// <summary>
    /// Audit log context of a permission change on a business profile.
    /// </summary>
    public class BusinessProfileAuditLogContext : AuditLogContext
    {
        /// <summary>
        /// Id of the changed role.
        /// </summary>
        public Guid RoleId { get; set; }

        /// <summary>
        /// Id of the business profile.
        /// </summary>
        public Guid ProfileId { get; set; }
    }
}
