/*
 * Two authorized POST endpoints for role permissions. The first asks the authorization service
 * about a set of roles and returns only entries for the ids the caller sent. The second works in
 * order: a helper authorizes and prepares the update, each setting gets per-role audit
 * information, the update is applied, and the session's cached permissions are refreshed with the
 * changes it returned.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Calrara.Fx.Models.Security;
using Calrara.Fx.Models.Shared;
using Calrara.Fx.NetCore.WebApp.Services;
using Calrara.Fx.Security;
using Calrara.Fx.Utilities;

namespace Calrara.Fx.NetCore.WebApp.Controllers;

[Route("api/security")]
public class SecurityController(
    ICalraraAuthorizationService authorizationService,
    IPermissionStoreChangedHelperForCurrentIdentity storeChangedHelper,
    IAuditLogPermissionInfoService auditLogUpdateInfo,
    IPermissionStore permissionStore,
    ILogger<SecurityController> logger
) : Controller
{
    private ICalraraAuthorizationService AuthorizationService { get; } = authorizationService;
    private IPermissionStoreChangedHelperForCurrentIdentity StoreChangedHelper { get; } = storeChangedHelper;
    private IAuditLogPermissionInfoService AuditLogUpdateInfo { get; } = auditLogUpdateInfo;

    private IPermissionStore PermissionStore { get; } = permissionStore;
    private ILogger<SecurityController> Logger { get; } = logger;

    [HttpPost]
    [Route("roles/custom/evaluate")]
    [Authorize]
    public async ValueTask<Dictionary<Guid, RoleEvaluationResult>> EvaluateCustomRoles([FromBody] IEnumerable<Guid> roleIds)
    {
        // The ids are copied once into an array for the service. The filter below then drops any
        // key the caller did not send. For example, sending A and B while the service answers for
        // A, B and C returns only A and B.
        var results = await this.AuthorizationService.GetAuthorizedRolesAsync(roleIds.ToArray());

        return results
            .Where(r => roleIds.Contains(r.Key))
            .ToDictionary(r => r.Key, r => r.Value);
    }

    [HttpPost]
    [Route("update/settings")]
    [Authorize]
    public async ValueTask<ApiResponse> AddOrUpdatePermissionSettings([FromBody] RolePermissionSettingWithContextParam permissionSettingsWithContext)
    {
        try
        {
            // The helper decides authorization before anything is read or written. An unauthorized
            // caller gets the unauthorized response with no store access and no exception.
            var updateContext = await this.StoreChangedHelper.InitUpdateAsync(permissionSettingsWithContext);
            if (!updateContext.IsAuthorized)
            {
                return ApiUtils.CreateUnauthorizedResponse();
            }

            // From here on, settings come from the update context rather than the raw body. The
            // audit call below still reads the context parameter from the request.
            var settings = updateContext.PermissionSettingsWithContext;

            if (settings.PermissionSettings != null)
            {
                // All related roles are fetched in one call. A setting whose RoleId matches none
                // of them still gets audit information, computed with a null role.
                var lstRoles = await this.PermissionStore.GetRolesByIdsAsync(updateContext.RelatedRoleIds.ToArray());

                foreach (var setting in settings.PermissionSettings)
                {
                    var role = lstRoles.FirstOrDefault(r => r.Id == setting.RoleId);

                    var auditLogUpdateInfo = await this.AuditLogUpdateInfo.UpdateAuditLogInfo(permissionSettingsWithContext.PermissionContextParam, role);
                    setting.AuditLogUpdateInfo = auditLogUpdateInfo;
                }
            }

            // The cache refresh needs the updates returned here, so it has to come after
            // UpdateAsync. A failure in either step lands in the catch, which logs the full
            // exception text.
            var updates = await updateContext.UpdateAsync();
            await this.PermissionStore.EnsureLatestCacheInSession(updates);

            return ApiUtils.CreateSuccessResponse();
        }
        catch (Exception ex)
        {
            this.Logger.LogError(ex, "{ErrorMessage}", ex.ToString());
            return ApiUtils.CreateErrorResponse(ex);
        }
    }
}
