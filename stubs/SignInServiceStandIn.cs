// Stand-in for the platform's sign-in service (IAuthService). It is not a sign-in service: it
// knows the users (token key -> identity) and apps (client id -> secret) listed in the settings,
// answers any other key with a failed result that carries a login URL built from the DNS
// settings, and creates the anonymous result.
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

        private static readonly ConcurrentDictionary<string, bool> InvalidatedTokenKeys = new ConcurrentDictionary<string, bool>();
        private IOptionsMonitor<StandInSettings> Settings { get; }
        private IOptionsMonitor<CalraraServicesDnsSettings> DnsSettings { get; }

        public SignInServiceStandIn(IOptionsMonitor<StandInSettings> settings, IOptionsMonitor<CalraraServicesDnsSettings> dnsSettings)
        {
            Settings = settings;
            DnsSettings = dnsSettings;
        }

        public ValueTask<AuthValidationResult> AuthenticateWithTokenKeyAsync(string tokenKey, bool allowSessionWithNoClaim = false, string requestUrl = null)
        {
            if (tokenKey != null && !InvalidatedTokenKeys.ContainsKey(tokenKey) && Settings.CurrentValue.Users.TryGetValue(tokenKey, out var identity))
                return ValueTask.FromResult<AuthValidationResult>(new AuthValidationSuccessResult { TokenKey = tokenKey, Identity = identity, CanRetrieveAccessTokens = Settings.CurrentValue.PrimaryResources.Count > 0 });

            return ValueTask.FromResult<AuthValidationResult>(new AuthValidationFailedResult
            {
                Reason = tokenKey == null ? "Missing token key." : "Unknown token key.",
                AuthenticationUrl = CreateLoginUrl(requestUrl)
            });
        }

        /// <summary>
        /// A known, valid token key gets an access token for each resource; the token names the
        /// resource and the identity it was issued to.
        /// </summary>
        public ValueTask<AccessTokenCollection> GetAccessTokensWithCalraraTokenKeyAsync(string tokenKey, IEnumerable<string> resources)
        {
            var tokens = new AccessTokenCollection();
            if (tokenKey != null && !InvalidatedTokenKeys.ContainsKey(tokenKey) && Settings.CurrentValue.Users.TryGetValue(tokenKey, out var identity))
            {
                foreach (var resource in resources)
                    tokens[resource] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{identity}|{resource}"));
            }
            return ValueTask.FromResult(tokens);
        }

        public ValueTask InvalidateCalraraTokenAsync(string tokenKey)
        {
            if (tokenKey != null)
                InvalidatedTokenKeys[tokenKey] = true;
            return ValueTask.CompletedTask;
        }

        public ValueTask<AuthValidationResult> AuthenticateWithAppContextAsync(Guid clientId, string clientSecret)
        {
            if (Settings.CurrentValue.Apps.TryGetValue(clientId, out var secret) && secret == clientSecret)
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
