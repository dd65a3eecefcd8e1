/*
 * Registers the web app's authorization setup: the SecurityController, a default policy that
 * requires an authenticated user, a named policy for extension-only access, a custom policy
 * provider, two authorization handlers and a scoped context provider based on the HTTP request.
 * The caller's delegate first fills a CalraraAuthorizationOptions object. Its flag decides whether
 * the default policy also names the CalraraTokenCookie scheme, and its own delegate runs last on
 * the AuthorizationOptions. All registrations run through Config.RunOneTimeOnly inside the
 * AddImplementationsInternal callback.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Calrara.Fx.HostConfiguration;
using Calrara.Fx.NetCore.WebApp.Contexts;
using Calrara.Fx.NetCore.WebApp.Controllers;
using Calrara.Fx.NetCore.WebApp.Security;
using Calrara.Fx.NetCore.WebApp.Security.Requirements;
using Calrara.Fx.NetCore.WebApp.Security.RequirementHandlers;
using System;

namespace Calrara.Fx.NetCore.WebApp.HostConfiguration.ConfiguredImplementations
{
    /// <summary>
    /// Additional configuration used by the host configuration builders
    /// </summary>
    internal class AuthorizationConfiguration : CalraraHostConfigurationBase
    {
        /// <summary>
        /// The constructor for the configuration
        /// </summary>
        /// <param name="config">the configuration object</param>
        public AuthorizationConfiguration(ICalraraWebAppConfiguration config) : base(config)
        { }


        /// <summary>
        /// Used to configure the services to use the <see cref="AuthorizationConfiguration"/>
        /// </summary>
        /// <param name="configureOptions">The delegate to configure the authorization options</param>
        public void AddImplementations(Action<CalraraAuthorizationOptions> configureOptions = null)
        {
            AddImplementationsInternal(services =>
            {
                var calraraAuthorizationOptions = new CalraraAuthorizationOptions();

                // configureOptions may be null; the new CalraraAuthorizationOptions then keeps its
                // defaults.
                configureOptions?.Invoke(calraraAuthorizationOptions);

                Config.RunOneTimeOnly(() =>
                {
                    ((ICalraraWebAppConfiguration)Config).ManuallyRegisterAssembyControllers().Add<SecurityController>();

                    services.AddAuthorization(options =>
                    {
                        AddCalraraPolicies(options);

                        var defaultPolicyBuilder = new AuthorizationPolicyBuilder()
                                                        .RequireAuthenticatedUser();

                        if (calraraAuthorizationOptions.RequireCalraraTokenAuthentication)
                        {
                            defaultPolicyBuilder.AddAuthenticationSchemes("CalraraTokenCookie");
                        }

                        options.DefaultPolicy = defaultPolicyBuilder.Build();

                        // This delegate runs after DefaultPolicy is set, so it can replace or
                        // extend the defaults set above.
                        calraraAuthorizationOptions.DelegateConfigureAuthorization?.Invoke(options);
                    });



                    // This registration comes after AddAuthorization, and the container resolves
                    // the last registration of a service type, so this provider is used for
                    // IAuthorizationPolicyProvider.
                    services.AddSingleton<Microsoft.AspNetCore.Authorization.IAuthorizationPolicyProvider,
                                          AuthorizationPolicyProvider>();

                    services.AddScoped<IAuthorizationHandler, RequiredCalraraRoleHandler>();
                    services.AddScoped<IAuthorizationHandler, ExtensionElevatedRoleHandler>();

                    services.AddScoped<Fx.Contexts.Scoped.IScopedContextProvider, HttpRequestScopedContextProvider>();
                });

            });
        }


        private void AddCalraraPolicies(AuthorizationOptions options)
        {
            // The policy holds only a requirement. The check itself happens in whichever
            // registered IAuthorizationHandler handles ExtensionAllowedOnlyRequirement.
            options.AddPolicy("CalraraExtensionOnly", policyBuilder =>
            {
                policyBuilder.AddRequirements(new ExtensionAllowedOnlyRequirement());
            });
        }
    }
}
