namespace Calrara.Fx.Models.AuditLogs
{
    /// <summary>
    /// What an audit log entry is about.
    /// </summary>
    public class AuditLogContext
    {
        /// <summary>
        /// Title of the entry.
        /// </summary>
        public string Title { get; set; }
    }
}
