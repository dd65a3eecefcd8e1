using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calrara.Fx.Models.Identities;

namespace Calrara.Fx.Security
{
    /// <summary>
    /// Validates tokens and credentials and fetches access tokens.
    /// </summary>
    public interface IAuthService
    {
        /// <summary>
        /// Validates a token key (which may be null); a failed result may carry a login URL.
        /// </summary>
        ValueTask<AuthValidationResult> AuthenticateWithTokenKeyAsync(string tokenKey, bool allowSessionWithNoClaim = false, string requestUrl = null);

        /// <summary>
        /// Gets access tokens for the resources with a token key.
        /// </summary>
        ValueTask<AccessTokenCollection> GetAccessTokensWithCalraraTokenKeyAsync(string tokenKey, IEnumerable<string> resources);

        /// <summary>
        /// Invalidates a token key.
        /// </summary>
        ValueTask InvalidateCalraraTokenAsync(string tokenKey);

        /// <summary>
        /// Validates client credentials.
        /// </summary>
        ValueTask<AuthValidationResult> AuthenticateWithAppContextAsync(Guid clientId, string clientSecret);

        /// <summary>
        /// Creates the result used for anonymous access.
        /// </summary>
        ValueTask<AuthValidationResult> CreateAnonymousValidationResult();
    }
}
