namespace Calrara.Fx.Models.AuditLogs
{
    /// <summary>
    /// Audit log information attached to a change.
    /// </summary>
    public class AuditLogUpdateInfo
    {
        /// <summary>
        /// Context of the entry.
        /// </summary>
        public AuditLogContext Context { get; set; }

        /// <summary>
        /// Category of the entry, e.g. "Tenant Administration".
        /// </summary>
        public string Category { get; set; }
    }
}
