using Microsoft.AspNetCore.Authorization;

namespace Calrara.Fx.NetCore.WebApp.Security.Requirements
{
    /// <summary>
    /// Only a request signed in with app credentials passes.
    /// </summary>
    public class ExtensionAllowedOnlyRequirement : IAuthorizationRequirement
    {
    }
}
