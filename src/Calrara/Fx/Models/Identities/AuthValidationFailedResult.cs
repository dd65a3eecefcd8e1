using System;

namespace Calrara.Fx.Models.Identities
{
    /// <summary>
    /// A failed authentication attempt.
    /// </summary>
    public class AuthValidationFailedResult : AuthValidationResult
    {
        /// <summary>
        /// Why authentication failed.
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Where to send the user to log in, if known.
        /// </summary>
        public Uri AuthenticationUrl { get; set; }
    }
}
