// Stand-in for the platform's sign-in service (IAuthService). It is not a sign-in service: it
// knows the users (token key -> identity) and apps (client id -> secret) listed in the settings.
// A listed user's key is exchanged for a session key, which the handler then stores in the token
// cookie; a session key stays valid until it is invalidated. Any other key gets a failed result
// that carries a login URL built from the DNS settings. It also creates the anonymous result.
using Calrara.Fx;
using Calrara.Fx.Models;
using Calrara.Fx.Models.AppSettings;
using Calrara.Fx.Models.Identities;
using Calrara.Fx.Security;
using Microsoft.Extensions.Options;
using System.Collections.Concurrent;
using System.Web;

namespace Calrara.Fx.Stubs
{
    public class SignInServiceStandIn : IAuthService
    {
        internal const string AppOnlyTokenKey = "AppOnly";
        internal const string LoginPath = "/auth/login";

        private static readonly ConcurrentDictionary<string, string> Sessions = new ConcurrentDictionary<string, string>();
        private IOptionsMonitor<StandInSettings> Settings { get; }
        private IOptionsMonitor<CalraraServicesDnsSettings> DnsSettings { get; }

        public SignInServiceStandIn(IOptionsMonitor<StandInSettings> settings, IOptionsMonitor<CalraraServicesDnsSettings> dnsSettings)
        {
            Settings = settings;
            DnsSettings = dnsSettings;
        }

        public ValueTask<AuthValidationResult> AuthenticateWithTokenKeyAsync(string tokenKey, bool allowSessionWithNoClaim = false, string requestUrl = null)
        {
            if (tokenKey != null && Settings.CurrentValue.Users.TryGetValue(tokenKey, out var identity))
            {
                var sessionKey = Guid.NewGuid().ToString("N");
                Sessions[sessionKey] = identity;
                return ValueTask.FromResult(Success(sessionKey, identity));
            }
            if (tokenKey != null && Sessions.TryGetValue(tokenKey, out identity))
                return ValueTask.FromResult(Success(tokenKey, identity));

            return ValueTask.FromResult<AuthValidationResult>(new AuthValidationFailedResult
            {
                Reason = tokenKey == null ? "Missing token key." : "Unknown token key.",
                AuthenticationUrl = CreateLoginUrl(requestUrl)
            });
        }

        /// <summary>
        /// A session key gets an access token for each resource; the token names the
        /// resource and the identity it was issued to.
        /// </summary>
        public ValueTask<AccessTokenCollection> GetAccessTokensWithCalraraTokenKeyAsync(string tokenKey, IEnumerable<string> resources)
        {
            var tokens = new AccessTokenCollection();
            if (tokenKey != null && Sessions.TryGetValue(tokenKey, out var identity))
            {
                foreach (var resource in resources)
                    tokens[resource] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{identity}|{resource}"));
            }
            return ValueTask.FromResult(tokens);
        }

        public ValueTask InvalidateCalraraTokenAsync(string tokenKey)
        {
            if (tokenKey != null)
                Sessions.TryRemove(tokenKey, out _);
            return ValueTask.CompletedTask;
        }

        public ValueTask<AuthValidationResult> AuthenticateWithAppContextAsync(Guid clientId, string clientSecret)
        {
            if (Settings.CurrentValue.Apps.TryGetValue(clientId.ToString(), out var secret) && secret == clientSecret)
                return ValueTask.FromResult<AuthValidationResult>(new AuthValidationSuccessResult { TokenKey = AppOnlyTokenKey, Identity = clientId.ToString() });

            return ValueTask.FromResult<AuthValidationResult>(new AuthValidationFailedResult { Reason = "Unknown app or wrong secret." });
        }

        public ValueTask<AuthValidationResult> CreateAnonymousValidationResult()
        {
            return ValueTask.FromResult<AuthValidationResult>(new AuthValidationSuccessResult
            {
                TokenKey = SharedConstants.Security.AnonymousUserName,
                Identity = SharedConstants.Security.AnonymousUserName
            });
        }

        private AuthValidationResult Success(string tokenKey, string identity)
        {
            return new AuthValidationSuccessResult { TokenKey = tokenKey, Identity = identity, CanRetrieveAccessTokens = Settings.CurrentValue.PrimaryResources.Count > 0 };
        }

        private Uri CreateLoginUrl(string requestUrl)
        {
            var webApp = DnsSettings.CurrentValue.GetServiceDns(SharedConstants.CalraraServices.Calrara.WebApp.Id, SchemaPrefix.Https);
            if (webApp.IsNull())
                return null;

            var loginUrl = webApp + LoginPath;
            if (requestUrl.IsNotNull())
                loginUrl += $"?{CalraraAuthConstants.RestQueryParameter.RedirectUrl}={HttpUtility.UrlEncode(requestUrl)}";
            return new Uri(loginUrl);
        }
    }
}
