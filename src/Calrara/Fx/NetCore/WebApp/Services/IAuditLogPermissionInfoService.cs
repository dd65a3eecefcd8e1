using System.Threading.Tasks;
using Calrara.Fx.Models.AuditLogs;
using Calrara.Fx.Models.Security;

namespace Calrara.Fx.NetCore.WebApp.Services
{
    /// <summary>
    /// Service used to get information for the audit log entry.
    /// </summary>
    public interface IAuditLogPermissionInfoService
    {
        /// <summary>
        /// Updates the audit log information for populating the audit log.
        /// </summary>
        ValueTask<AuditLogUpdateInfo> UpdateAuditLogInfo(PermissionContextParam contextParam, CalraraRole role);
    }
}
