/*
 * Registers the Calrara token-cookie authentication scheme on an AuthenticationBuilder, so that
 * requests for that scheme go to CalraraAuthenticationHandler.
 */
using System;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Calrara.Fx.NetCore.WebApp.Security;

namespace Microsoft.Extensions.DependencyInjection
{
    internal static class AuthenticationExtensions
    {
        public static AuthenticationBuilder AddCalraraAuthentication(this AuthenticationBuilder builder, Action<CalraraAuthenticationOptions> configureOptions = null)
        {
            // A null callback becomes a no-op, so AddScheme always receives a delegate and the
            // options keep their defaults.
            if (configureOptions is null)
            {
                configureOptions = _ => { };
            }

            return AddCalraraTokenCookieAuth(builder, configureOptions);
        }

        private static AuthenticationBuilder AddCalraraTokenCookieAuth(this AuthenticationBuilder builder, Action<CalraraAuthenticationOptions> configureOptions)
        {
            // The scheme is registered under the name "CalraraTokenCookie". Policies and
            // challenges must reference that exact string to select CalraraAuthenticationHandler.
            return builder.AddScheme<CalraraAuthenticationOptions, CalraraAuthenticationHandler>("CalraraTokenCookie", configureOptions);
        }
    }
}
