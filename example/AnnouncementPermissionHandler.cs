/*
 * Decides who may edit and who may publish Announcement data. Editing is granted to every caller
 * without any check, while publishing asks the authorization service about the TenantAdministrator
 * role.
 */
using Calrara.Fx.NetCore.VersionedData;
using Calrara.Fx.Security;

namespace Calrara.Fx.Example
{
    /// <summary>
    /// Every signed-in user may edit announcements; publishing and deleting take the Tenant
    /// Administrator role.
    /// </summary>
    public class AnnouncementPermissionHandler : IVersionedDataTypePermissionHandler<Announcement>
    {
        private static readonly Guid TenantAdministrator = new Guid("67daa6ca-168e-458f-96c8-4162b77fc99f");
        private ICalraraAuthorizationService Authorization { get; }

        public AnnouncementPermissionHandler(ICalraraAuthorizationService authorization)
        {
            Authorization = authorization;
        }

        public ValueTask<bool> CanEditAsync(Guid id)
        {
            return ValueTask.FromResult(true);
        }

        public async ValueTask<bool> CanPublishAsync(Guid id)
        {
            // Publishing is allowed only when the returned roles contain TenantAdministrator and
            // that entry is marked authorized. A result without the entry gives false.
            var roles = await Authorization.GetAuthorizedRolesAsync(new[] { TenantAdministrator });
            return roles.TryGetValue(TenantAdministrator, out var role) && role.IsAuthorized;
        }
    }
}
