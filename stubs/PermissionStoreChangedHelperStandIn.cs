// Stand-in for the platform's permission updates by the signed-in identity
// (IPermissionStoreChangedHelperForCurrentIdentity): an update is allowed when the identity
// administers every role it concerns, and is applied to the role store; its audit-log info is
// kept there and logged.
using Calrara.Fx.Contexts;
using Calrara.Fx.Models.Security;
using Calrara.Fx.Security;
using Microsoft.Extensions.Logging;

namespace Calrara.Fx.Stubs
{
    public class PermissionStoreChangedHelperStandIn : IPermissionStoreChangedHelperForCurrentIdentity
    {
        private RoleStore Roles { get; }
        private ICalraraContext CalraraContext { get; }
        private ILogger<PermissionStoreChangedHelperStandIn> Logger { get; }

        public PermissionStoreChangedHelperStandIn(RoleStore roles, ICalraraContext calraraContext, ILogger<PermissionStoreChangedHelperStandIn> logger)
        {
            Roles = roles;
            CalraraContext = calraraContext;
            Logger = logger;
        }

        public ValueTask<IPermissionStoreUpdateContext> InitUpdateAsync(RolePermissionSettingWithContextParam permissionSettingsWithContext)
        {
            var roleIds = permissionSettingsWithContext?.PermissionSettings?.Select(s => s.RoleId).Distinct().ToList() ?? new List<Guid>();
            return ValueTask.FromResult<IPermissionStoreUpdateContext>(new UpdateContext(Roles, Logger)
            {
                IsAuthorized = roleIds.All(id => Roles.Administers(id, CalraraContext.Identity)),
                PermissionSettingsWithContext = permissionSettingsWithContext,
                RelatedRoleIds = roleIds
            });
        }

        private class UpdateContext(RoleStore roles, ILogger logger) : IPermissionStoreUpdateContext
        {
            public bool IsAuthorized { get; init; }
            public RolePermissionSettingWithContextParam PermissionSettingsWithContext { get; init; }
            public IList<Guid> RelatedRoleIds { get; init; }

            /// <summary>Applies the settings; the updates are the ids of the changed roles.</summary>
            public ValueTask<object> UpdateAsync()
            {
                foreach (var setting in PermissionSettingsWithContext.PermissionSettings ?? new List<RolePermissionSetting>())
                {
                    roles.Apply(setting);
                    logger.LogInformation("Audit log: {Category}: {Title}", setting.AuditLogUpdateInfo?.Category, setting.AuditLogUpdateInfo?.Context?.Title);
                }
                return ValueTask.FromResult<object>(RelatedRoleIds);
            }
        }
    }
}
