// Stand-in for the platform's permission store (IPermissionStore): reads the roles of the role
// store and marks changed roles in the session cache state.
using Calrara.Fx.Caching;
using Calrara.Fx.Models.Security;
using Calrara.Fx.Security;

namespace Calrara.Fx.Stubs
{
    public class PermissionStoreStandIn : IPermissionStore
    {
        private RoleStore Roles { get; }
        private ISessionCacheStateManager SessionCacheState { get; }

        public PermissionStoreStandIn(RoleStore roles, ISessionCacheStateManager sessionCacheState)
        {
            Roles = roles;
            SessionCacheState = sessionCacheState;
        }

        public ValueTask<IList<CalraraRole>> GetRolesByIdsAsync(Guid[] roleIds)
        {
            IList<CalraraRole> roles = roleIds.Select(Roles.Find).Where(r => r != null).Select(r => new CalraraRole { Id = r.Id, Name = r.Name }).ToList();
            return ValueTask.FromResult(roles);
        }

        /// <summary>The updates are the ids of the changed roles.</summary>
        public ValueTask EnsureLatestCacheInSession(object updates)
        {
            foreach (var roleId in (IEnumerable<Guid>)updates)
                SessionCacheState.EnsureKey($"CalraraRole-{roleId}");
            return ValueTask.CompletedTask;
        }
    }
}
