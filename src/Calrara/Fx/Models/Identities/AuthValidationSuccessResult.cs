using Calrara.Fx.Models.Security;

namespace Calrara.Fx.Models.Identities
{
    /// <summary>
    /// A successful authentication attempt.
    /// </summary>
    public class AuthValidationSuccessResult : AuthValidationResult
    {
        /// <summary>
        /// True when access tokens can be fetched with the token key.
        /// </summary>
        public bool CanRetrieveAccessTokens { get; set; }

        /// <summary>
        /// The validated token key.
        /// </summary>
        public string TokenKey { get; set; }

        /// <summary>
        /// The authenticated identity.
        /// </summary>
        public string Identity { get; set; }

        /// <summary>
        /// Creates a token carrying this result's token key.
        /// </summary>
        public CalraraToken CreateCalraraToken()
        {
            return new CalraraToken
            {
                TokenKey = this.TokenKey
            };
        }
    }
}
