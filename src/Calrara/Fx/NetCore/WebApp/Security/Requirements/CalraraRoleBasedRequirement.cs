using Microsoft.AspNetCore.Authorization;

namespace Calrara.Fx.NetCore.WebApp.Security.Requirements
{
    /// <summary>
    /// The signed-in identity must hold the role; the role is named by its id.
    /// </summary>
    public class CalraraRoleBasedRequirement : IAuthorizationRequirement
    {
        public CalraraRoleBasedRequirement(string roleName)
        {
            RoleName = roleName;
        }

        public string RoleName { get; }
    }
}
