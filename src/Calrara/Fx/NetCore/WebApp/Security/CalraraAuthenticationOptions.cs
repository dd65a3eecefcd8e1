using Microsoft.AspNetCore.Authentication;
using Calrara.Fx.Contexts;
using Calrara.Fx.NetCore.WebApp.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.Security
{
    /// <summary>
    /// Options for the calrara authentication scheme
    /// </summary>
    public class CalraraAuthenticationOptions : AuthenticationSchemeOptions
    {
        /// <inheritdoc />
        public CalraraAuthenticationOptions()
        {
            // The list is created here so handlers can be added without a null check; the setter
            // is private, so the list instance is never replaced.
            AllowAnonymousAssertionHandlers = new List<Func<ICalraraRequestContext, IServiceProvider, ValueTask<bool>>>();
        }

        /// <summary>
        /// Handlers which can assert if an calrara context should be allowed anonymous access
        /// </summary>
        public IList<Func<ICalraraRequestContext, IServiceProvider, ValueTask<bool>>> AllowAnonymousAssertionHandlers { get; private set; }

        /// <summary>
        /// Modification delegate which is used to determine if any calrara authentication requests are allowed to be redirected
        /// </summary>
        public Func<ICalraraContext, ICalraraRequestContext, bool> AllowAuthenticationRedirect { get; private set; }

        /// <summary>
        /// Adds a handler which can assert if a request should be allowed anonymous access
        /// </summary>
        public CalraraAuthenticationOptions ConfigureAllowAnonymous(Func<ICalraraRequestContext, IServiceProvider, ValueTask<bool>> handler)
        {
            // Handlers accumulate; each call adds another and duplicates are kept. A null handler
            // is not rejected.
            AllowAnonymousAssertionHandlers.Add(handler);

            // Returns this instance so configuration calls can be chained.
            return this;
        }

        /// <summary>
        /// An action to configure if authentication redirects are allowed
        /// </summary>
        public CalraraAuthenticationOptions ConfigureAuthenticationRedirect(Func<ICalraraContext, ICalraraRequestContext, bool> handler)
        {
            // Only one redirect handler is kept; a later call replaces the earlier one. It stays
            // null until this is called.
            AllowAuthenticationRedirect = handler;

            return this;
        }
    }
}
