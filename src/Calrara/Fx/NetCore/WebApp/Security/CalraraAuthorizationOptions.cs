using Microsoft.AspNetCore.Authorization;
using System;

namespace Calrara.Fx.NetCore.WebApp.Security
{
    /// <summary>
    /// Each method returns this instance so settings can be chained.
    /// </summary>
    public class CalraraAuthorizationOptions
    {
        /// <summary>
        /// Determines if Calrara token authentication is required
        /// </summary>
        internal Boolean RequireCalraraTokenAuthentication { get; private set; } = true;

        internal Action<AuthorizationOptions> DelegateConfigureAuthorization { get; private set; }

        /// <summary>
        /// Disable Calrara token authentication
        /// </summary>
        public CalraraAuthorizationOptions DisableCalraraTokenAuthentication()
        {
            // The flag starts true, and this call can only turn it off; there is no way to turn it
            // back on.
            RequireCalraraTokenAuthentication = false;

            return this;
        }

        /// <summary>
        /// Configuration delegate for a authorization modification.
        /// </summary>
        public CalraraAuthorizationOptions ConfigureAuthorization(Action<AuthorizationOptions> delegateConfigureAuthorization)
        {
            // Only one delegate is kept; calling again replaces the previous one. It stays null
            // until set.
            DelegateConfigureAuthorization = delegateConfigureAuthorization;

            return this;
        }
    }
}
