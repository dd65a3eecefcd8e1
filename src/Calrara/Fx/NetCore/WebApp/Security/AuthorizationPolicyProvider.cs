/*
 * Resolves authorization policies by name. A name the base provider has registered returns that
 * policy; any other name gets a policy built from the default policy plus a
 * CalraraRoleBasedRequirement carrying that name.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using Calrara.Fx.NetCore.WebApp.Security.Requirements;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.Security
{
    public class AuthorizationPolicyProvider : DefaultAuthorizationPolicyProvider
    {
        private readonly IOptions<AuthorizationOptions> _options;
        public AuthorizationPolicyProvider(IOptions<AuthorizationOptions> options) : base(options)
        {
            _options = options;
        }

        public override async Task<AuthorizationPolicy> GetPolicyAsync(string policyName)
        {
            var result = await base.GetPolicyAsync(policyName);
            if (result == null)
            {

                // Seeding the builder with the default policy keeps its requirements and schemes,
                // so the role requirement is added on top of them.
                var policyBuilder = new AuthorizationPolicyBuilder(await GetDefaultPolicyAsync());

                policyBuilder.AddRequirements(new CalraraRoleBasedRequirement(policyName));

                result = policyBuilder.Build();
            }


            return result;
        }
    }
}
