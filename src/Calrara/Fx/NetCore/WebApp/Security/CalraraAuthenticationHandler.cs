/*
 * Authenticates requests for a custom ASP.NET Core scheme and turns challenges into login
 * redirects. HandleAuthenticateAsync first copies route flags (AllowAnonymous, AllowMobileLogin)
 * into the shared authentication context, found by app instance id or request path. It then tries
 * client credentials, the user's token key and finally anonymous access. Each step writes the
 * shared AuthValidationResult property, so later steps and HandleChallengeAsync see what came
 * before, and FinalizeAuthentication turns the last result into a ticket or a failure.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Calrara.Fx.AppRoutes;
using Calrara.Fx.Contexts;
using Calrara.Fx.Contexts.Scoped;
using Calrara.Fx.Models;
using Calrara.Fx.Models.AppSettings;
using Calrara.Fx.Models.Apps;
using Calrara.Fx.Models.Identities;
using Calrara.Fx.Models.Security;
using Calrara.Fx.NetCore.WebApp.Extensions;
using Calrara.Fx.NetCore.WebApp.Services;
using Calrara.Fx.Security;
using Calrara.Fx.Users;
using System;
using System.Linq;
using System.Security;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Extensions;

namespace Calrara.Fx.NetCore.WebApp.Security
{
    public class CalraraAuthenticationHandler : AuthenticationHandler<CalraraAuthenticationOptions>
    {
        private IAuthService AuthService { get; }
        private ICalraraScopedContext CalraraScopedContext { get; }
        private ICalraraRequestContext CalraraRequestContext { get; }
        private ICalraraUserTokenProvider CalraraUserTokenProvider { get; }
        private ICalraraContext CalraraContext { get; }
        private IAppRouteService AppRouteService { get; }
        private ICalraraAuthenticationContext CalraraAuthenticationContext { get; }
        private CalraraServicesDnsSettings ServiceDns { get; }
        private String BaseUrl { get; }
        /// <summary>
        /// Null until a step sets it; FinalizeAuthentication treats null like a failure with a
        /// generic reason.
        /// </summary>
        private AuthValidationResult AuthValidationResult { get; set; }
        private IAzureAdResources AzureAdResources { get; }
        private IServiceProvider ServiceProvider { get; }

        public CalraraAuthenticationHandler(
            IOptionsMonitor<CalraraAuthenticationOptions> options,
            ILoggerFactory logger,
            UrlEncoder encoder,
            ISystemClock clock,
            IAuthService authService,
            ICalraraScopedContext calraraScopedContext,
            ICalraraRequestContext calraraRequestContext,
            ICalraraUserTokenProvider calraraUserTokenProvider,
            IOptionsMonitor<CalraraServicesDnsSettings> dnsOptions,
            ICalraraContext calraraContext,
            IAppRouteService appRouteService,
            ICalraraAuthenticationContext calraraAuthenticationContext,
            IAzureAdResources azureAdResources,
            IServiceProvider serviceProvider) 
            : base(options, logger, encoder, clock)
        {
            this.AuthService = authService;
            this.CalraraScopedContext = calraraScopedContext;
            this.CalraraRequestContext = calraraRequestContext;
            // BaseUrl, used for the Teams redirect, is read from the DNS settings after
            // TryReplaceWithCustomDomain has applied the request's absolute URL.
            this.ServiceDns = dnsOptions.CurrentValue.TryReplaceWithCustomDomain(calraraRequestContext.AbsoluteUrl);
            this.BaseUrl = this.ServiceDns.GetServiceDns(SharedConstants.CalraraServices.Calrara.WebApp.Id, SchemaPrefix.Https);
            this.CalraraUserTokenProvider = calraraUserTokenProvider;
            this.CalraraContext = calraraContext;
            this.AppRouteService = appRouteService;
            this.CalraraAuthenticationContext = calraraAuthenticationContext;
            this.AzureAdResources = azureAdResources;
            this.ServiceProvider = serviceProvider;
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            try
            {
                await this.InitAuthenticationAsync();

                // A request without a token, or with a token lacking TokenKey, tries app-only
                // credentials first; one carrying a key goes straight to token-key validation.
                if (this.CalraraUserTokenProvider.Token.IsNull() || this.CalraraUserTokenProvider.Token?.TokenKey.IsNull() == true)
                {
                    // First: Try to authenticate anonymous with app context only
                    await this.HandleAppOnlyAuthenticationAsync();

                    // Second: Authenticate as user if app context couldn't be authenticated
                    if (this.AuthValidationResult.IsNull() || this.AuthValidationResult is AuthValidationFailedResult)
                    {
                        // Reached when no client credentials were given or they failed; the token
                        // key passed is then null.
                        await this.HandleTokenKeyAuthenticationAsync();
                    }
                }
                else
                {
                    await this.HandleTokenKeyAuthenticationAsync();
                }

                // Third: Handle anonymous if the validation is failed 
                if (this.AuthValidationResult.IsNull() || this.AuthValidationResult is AuthValidationFailedResult)
                {
                    await HandleAnonymousAuthentication();
                }

                // Finalize authentication
                return this.FinalizeAuthentication();
            }
            catch (Exception ex)
            {
                // Any exception is logged and anonymous access is still tried, so routes open to
                // anonymous users keep working. The exception becomes the failure unless anonymous
                // access or an earlier success left a non-failed result.
                this.Logger.LogError(ex, $"Failed to authenticate: {ex.Message}");
                await HandleAnonymousAuthentication();
                if (this.AuthValidationResult.IsNull() || this.AuthValidationResult is AuthValidationFailedResult)
                {
                    return AuthenticateResult.Fail(ex);
                }

                return this.FinalizeAuthentication();
            }
        }

        /// <summary>
        /// Redirects only when Options.AllowAuthenticationRedirect is set and returns true for this
        /// request; otherwise, or when no URL is found, the base scheme's challenge runs.
        /// </summary>
        protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            if (Options.AllowAuthenticationRedirect != null && Options.AllowAuthenticationRedirect.Invoke(this.CalraraContext, this.CalraraRequestContext))
            {
                var customUrl = String.Empty;

                // Check if this is Teams SSO flow
                if (IsTeamsSSOActivated())
                {
                    // Teams SSO requests go to the Teams login endpoint under BaseUrl, with the
                    // current request URL URL-encoded as the redirect parameter.
                    customUrl = $"{this.BaseUrl}{CalraraAuthConstants.RestRelativePath.AzureAdLoginMsTeamsRedirect}?{CalraraAuthConstants.RestQueryParameter.RedirectUrl}={System.Web.HttpUtility.UrlEncode(this.Context.Request.GetCurrentRequestUrl())}";
                }
                else
                {
                    // A failure from HandleAuthenticateAsync that already carries a login URL is
                    // reused without calling the auth service again.
                    if (this.AuthValidationResult.IsNotNull() && this.AuthValidationResult is AuthValidationFailedResult failedResult && failedResult.AuthenticationUrl.IsNotNull())
                    {
                        customUrl = failedResult.AuthenticationUrl.ToString();
                    }
                    else
                    {
                        // Otherwise the service is asked again with no token key, and a failed
                        // result supplies the login URL; the new result also replaces
                        // AuthValidationResult.
                        this.AuthValidationResult = await this.AuthService.AuthenticateWithTokenKeyAsync(null, allowSessionWithNoClaim: true, requestUrl: this.Context.Request.GetCurrentRequestUrl());
                        if (this.AuthValidationResult is AuthValidationFailedResult validationFailedResult)
                        {
                            customUrl = validationFailedResult.AuthenticationUrl.ToString();
                        }
                    }
                }

                if (customUrl.IsNotNull())
                {
                    this.Response.Redirect(customUrl);
                    return;
                }
            }

            await base.HandleChallengeAsync(properties);
        }

        /// <summary>
        /// Null gives a generic failure and a failed result gives its own Reason; any other result
        /// is treated as AuthValidationSuccessResult and becomes a ticket.
        /// </summary>
        private AuthenticateResult FinalizeAuthentication()
        {

            string failureReason = null;
            if (this.AuthValidationResult.IsNull())
            {
                failureReason = "There are unexpected errors occurred in authentication.";
            }
            else if (this.AuthValidationResult is AuthValidationFailedResult authValidationFailedResult)
            {
                failureReason = authValidationFailedResult.Reason;
            }

            if (failureReason.IsNotNull())
            {
                return AuthenticateResult.Fail(failureReason);
            }

            var success = this.AuthValidationResult as AuthValidationSuccessResult;

            // The shared context only gets the identity when one is present; otherwise its earlier
            // value is left as is.
            if (success.Identity.IsNotNull())
            {
                this.CalraraContext.Identity = success.Identity;
            }

            // When the validated key differs from the one the request carried, e.g. the request
            // had no token, the provider gets a token built from the success result.
            if (this.CalraraUserTokenProvider.Token?.TokenKey != success.TokenKey)
            {
                this.CalraraUserTokenProvider.Token = success.CreateCalraraToken();
            }

            // The identity string is used as both Name and NameIdentifier, and the ticket is
            // issued under this scheme's name.
            var claims = new[] { new Claim(ClaimTypes.Name, success.Identity), new Claim(ClaimTypes.NameIdentifier, success.Identity) };
            var identity = new ClaimsIdentity(claims, this.Scheme.Name);
            var principal = new ClaimsPrincipal(identity);
            var ticket = new AuthenticationTicket(principal, this.Scheme.Name);

            return AuthenticateResult.Success(ticket);
        }

        /// <summary>
        /// Sets the route flags on the shared authentication context, where
        /// HandleAnonymousAuthentication later reads AllowAnonymous; when no route is found the
        /// flags keep their current values.
        /// </summary>
        private async Task InitAuthenticationAsync()
        {
            // The condition is related to hmr
            // For local development, SPA applications is allowed to request the webpack-hmr path which will trigger the authentication.
            // No authentication should be done for the hmr path - Currently we don't have a practical way to exclude the path
            if (this.CalraraRequestContext.Path.ToString().EndsWith("/__webpack_hmr").IsFalse())
            {
                // Get AppInstanceId from Header or Parameter
                var appInstanceId = this.Context.GetCalraraParameter(CalraraAuthConstants.AppInstanceId);
                // Only a value parsing as a Guid is looked up by instance; a missing or malformed
                // parameter falls back to the route path.
                if (Guid.TryParse(appInstanceId, out var appInstanceIdVal))
                {
                    // Set the authentication context with AppInstanceId
                    await this.SetAuthenticationContextWithAppInstanceIdAsync(appInstanceIdVal);
                }
                else
                {
                    // Get appinstance from registration with the route path
                    await this.SetAuthenticationContextWithRoutePathAsync();
                }
            }
        }

        /// <summary>
        /// Looks up the route by request path, or by the Referer's path when the first path segment
        /// is an ignored catch-all path, so such requests take the flags of the page that issued
        /// them.
        /// </summary>
        private async Task SetAuthenticationContextWithRoutePathAsync()
        {
            string path = string.Empty;
            // Example: for "/api/items" the segment compared is "api".
            if (Constants.Paths.IgnoredCatchAllPaths.None(q => q == this.CalraraRequestContext.Path.Substring(1).Split("/")[0]))
            {
                path = this.CalraraRequestContext.Path;
            }
            else if (this.CalraraRequestContext.Referer.IsNotNull())
            {
                // new Uri throws for a Referer that is not absolute; the exception reaches the
                // catch in HandleAuthenticateAsync.
                path = new Uri(this.CalraraRequestContext.Referer).AbsolutePath;
            }

            if (path.IsNotNull())
            {
                AppRoute appRoute = await this.AppRouteService.GetByPathAsync(path);
                if (appRoute.IsNotNull())
                {
                    this.CalraraAuthenticationContext.AllowAnonymous = appRoute.AllowAnonymous;
                    this.CalraraAuthenticationContext.AllowMobileLogin = appRoute.AllowMobileLogin;
                }
            }

        }

        /// <summary>
        /// Same flag copying as the path lookup, keyed by the app instance id.
        /// </summary>
        private async Task SetAuthenticationContextWithAppInstanceIdAsync(Guid appInstanceId)
        {
            AppRoute appRoute = await this.AppRouteService.GetByAppInstanceIdAsync(appInstanceId);
            if (appRoute.IsNotNull())
            {
                // Set the calrara request context
                this.CalraraAuthenticationContext.AllowAnonymous = appRoute.AllowAnonymous;
                this.CalraraAuthenticationContext.AllowMobileLogin = appRoute.AllowMobileLogin;
            }
        }

        /// <summary>
        /// Validates the request's token key (null if absent); a success that can retrieve access
        /// tokens is only kept when a token exists for every primary Azure AD resource.
        /// </summary>
        private async Task HandleTokenKeyAuthenticationAsync()
        {
            this.AuthValidationResult = await this.AuthService.AuthenticateWithTokenKeyAsync(this.CalraraUserTokenProvider.Token?.TokenKey, allowSessionWithNoClaim: true, requestUrl: this.Context.Request.GetCurrentRequestUrl());

            if (this.AuthValidationResult is AuthValidationSuccessResult success && success.CanRetrieveAccessTokens)
            {
                // Getting the access tokens for the primary resources
                try
                {
                    var primaryResources = this.AzureAdResources.GetPrimaryResources();
                    var primaryAccessTokens = await this.AuthService.GetAccessTokensWithCalraraTokenKeyAsync(success.TokenKey, primaryResources);
                    // Stops at the first resource lacking a token; e.g. with resources A and B
                    // where only B lacks one, Reason names B.
                    foreach (var resource in primaryResources)
                    {
                        if (primaryAccessTokens.GetAccessTokenByResource(resource).IsNull())
                        {
                            this.AuthValidationResult = new AuthValidationFailedResult() { Reason = $"Failed to get access token for resource '{resource}'." };
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception while fetching tokens also turns the success into a failure,
                    // with the message appended to the reason.
                    var reason = $"Failed to get access tokens for primary resources.";
                    this.Logger.LogError(ex, reason);
                    this.AuthValidationResult = new AuthValidationFailedResult() { Reason = $"{reason} - {ex.Message}." };
                }

                // Covers both failure paths above; the key invalidated is the one the request
                // carried, not success.TokenKey.
                if (this.AuthValidationResult is AuthValidationFailedResult)
                {
                    await this.AuthService.InvalidateCalraraTokenAsync(this.CalraraUserTokenProvider.Token.TokenKey);
                }
            }
        }

        /// <summary>
        /// Runs only when the scoped context holds a ClientId that parses as a Guid and a
        /// ClientSecret; otherwise AuthValidationResult stays as it was.
        /// </summary>
        private async Task HandleAppOnlyAuthenticationAsync()
        {
            var clientId = this.CalraraScopedContext.ClientId;
            var clientSecret = this.CalraraScopedContext.ClientSecret;
            if (clientId.IsNotNull() && Guid.TryParse(clientId, out var clientIdVal) && clientSecret.IsNotNull())
            {
                this.AuthValidationResult = await this.AuthService.AuthenticateWithAppContextAsync(clientIdVal, clientSecret);
            }
        }

        /// <summary>
        /// Anonymous access is allowed by the route flag, else by ResourceConfiguration's
        /// auth-disabled resources, else by the first assertion handler returning true, and later
        /// handlers are skipped. When none allows it, AuthValidationResult is left untouched, so an
        /// earlier failure stands.
        /// </summary>
        private async ValueTask HandleAnonymousAuthentication()
        {

            var allowAnonymous = this.CalraraAuthenticationContext.AllowAnonymous;

            if (!allowAnonymous)
            {
                allowAnonymous = ResourceConfiguration.CheckAuthDisabledResources(this.CalraraRequestContext,this.ServiceProvider);
            }

            if (!allowAnonymous && Options.AllowAnonymousAssertionHandlers.Any())
            {
                foreach (var assertionFunc in Options.AllowAnonymousAssertionHandlers)
                {
                    allowAnonymous = await assertionFunc(this.CalraraRequestContext, this.ServiceProvider);
                    if (allowAnonymous)
                    {
                        break;
                    }
                }
            }

            if (allowAnonymous)
            {
                // Overwrites any earlier failed result, so FinalizeAuthentication works from the
                // anonymous result instead.
                this.AuthValidationResult = await this.AuthService.CreateAnonymousValidationResult();
            }
        }

        /// <summary>
        /// A plain, case-sensitive substring test on the raw query string:
        /// "?a=1&amp;inTeamsSSO=true" matches, "inTeamsSSO=True" does not.
        /// </summary>
        private bool IsTeamsSSOActivated()
        {
            if(this.Context.Request.QueryString.HasValue)
            {
                return this.Context.Request.QueryString.Value.Contains("inTeamsSSO=true");
            }

            return false;
        }
    }
}
