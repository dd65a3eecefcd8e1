/*
 * Authorization handler that marks the app-only requirement as met when the user is authenticated
 * and the current token is an app-only token.
 */
using Calrara.Fx.NetCore.WebApp.Security.Requirements;
using Calrara.Fx.Users;
using Microsoft.AspNetCore.Authorization;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.Security.RequirementHandlers
{
    /// <summary>
    /// Succeeds when the request is signed in with app credentials only.
    /// </summary>
    internal class ExtensionElevatedRoleHandler : AuthorizationHandler<ExtensionAllowedOnlyRequirement>
    {
        private ICalraraUserTokenProvider UserTokenProvider { get; }

        public ExtensionElevatedRoleHandler(ICalraraUserTokenProvider userTokenProvider)
        {
            UserTokenProvider = userTokenProvider;
        }

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, ExtensionAllowedOnlyRequirement requirement)
        {
            // Otherwise it neither succeeds nor fails, so another handler for the same requirement
            // can still make it pass; the handler does no async work and returns a completed task.
            if (context.User?.Identity?.IsAuthenticated == true && UserTokenProvider.IsAppOnlyToken(UserTokenProvider.Token))
                context.Succeed(requirement);
            return Task.CompletedTask;
        }
    }
}
