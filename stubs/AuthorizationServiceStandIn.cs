// Stand-in for the platform's permission service (ICalraraAuthorizationService): answers from the
// roles and members of the role store, for the identity signed in on this request.
using Calrara.Fx.Contexts;
using Calrara.Fx.Models.Security;
using Calrara.Fx.Security;

namespace Calrara.Fx.Stubs
{
    public class AuthorizationServiceStandIn : ICalraraAuthorizationService
    {
        private RoleStore Roles { get; }
        private ICalraraContext CalraraContext { get; }

        public AuthorizationServiceStandIn(RoleStore roles, ICalraraContext calraraContext)
        {
            Roles = roles;
            CalraraContext = calraraContext;
        }

        public ValueTask<Dictionary<Guid, RoleEvaluationResult>> GetAuthorizedRolesAsync(Guid[] roleIds)
        {
            return ValueTask.FromResult(roleIds.Distinct().ToDictionary(
                roleId => roleId,
                roleId => new RoleEvaluationResult { IsAuthorized = Roles.IsMember(roleId, CalraraContext.Identity) }));
        }
    }
}
