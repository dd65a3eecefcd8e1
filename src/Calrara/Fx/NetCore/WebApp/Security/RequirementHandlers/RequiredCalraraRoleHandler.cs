/*
 * Authorization handler that treats the requirement's role name as a role id and asks the
 * authorization service whether the current user holds that role.
 */
using Calrara.Fx.NetCore.WebApp.Security.Requirements;
using Calrara.Fx.Security;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.Security.RequirementHandlers
{
    /// <summary>
    /// Succeeds when the signed-in identity holds the required role.
    /// </summary>
    internal class RequiredCalraraRoleHandler : AuthorizationHandler<CalraraRoleBasedRequirement>
    {
        private ICalraraAuthorizationService AuthorizationService { get; }

        public RequiredCalraraRoleHandler(ICalraraAuthorizationService authorizationService)
        {
            AuthorizationService = authorizationService;
        }

        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, CalraraRoleBasedRequirement requirement)
        {
            // Unauthenticated users and role names that are not Guids end here without success,
            // leaving the requirement unmet unless another handler meets it.
            if (context.User?.Identity?.IsAuthenticated != true || !Guid.TryParse(requirement.RoleName, out var roleId))
                return;

            var results = await AuthorizationService.GetAuthorizedRolesAsync(new[] { roleId });
            // The result dictionary must contain the requested id and report it as authorized.
            if (results.TryGetValue(roleId, out var result) && result.IsAuthorized)
                context.Succeed(requirement);
        }
    }
}
