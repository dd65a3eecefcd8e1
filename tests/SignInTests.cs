/*
 * Checks how a request becomes signed in. Each test sends a GET through a client with no
 * credentials of its own and lets a delegate add a token key, app credentials, a referer or an app
 * instance header. It then inspects the status, the identity reported by the caller context route
 * and any token cookie the response sets. The last tests cover the token provider's passphrase
 * requirement and the role and extension policies behind two caller routes.
 */
using System.Net;
using Calrara.Fx.Contexts;
using Calrara.Fx.Models.AppSettings;
using Calrara.Fx.NetCore.WebApp.Services;
using Calrara.Fx.Users;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Calrara.Fx.NetCore.WebApp.Tests
{
    public class SignInTests
    {
        private const string AppClientId = "6f1d2c3b-4a5e-4f60-8a7b-9c0d1e2f3a4b";

        /// <summary>
        /// Identity is read only from a successful response on a path ending in "context"; for the
        /// role and extension routes it stays null, so callers of those look only at the status.
        /// </summary>
        private static async Task<(HttpResponseMessage Response, string Identity)> GetContextAsync(Action<HttpRequestMessage> prepare, string path = "/api/caller/context")
        {
            using var client = await ExampleHost.ClientAsync();
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            prepare(request);
            var response = await client.SendAsync(request);
            var identity = response.IsSuccessStatusCode && path.EndsWith("context") ? (string)JObject.Parse(await response.Content.ReadAsStringAsync())["identity"] : null;
            return (response, identity);
        }

        /// <summary>
        /// Returns the CalraraTokenKey cookie value, so "CalraraTokenKey=abc; path=/" gives "abc".
        /// It returns null when there is no Set-Cookie header or no such cookie, and
        /// SingleOrDefault throws if two are set.
        /// </summary>
        private static string TokenCookie(HttpResponseMessage response)
        {
            return response.Headers.TryGetValues("Set-Cookie", out var cookies)
                ? cookies.SingleOrDefault(c => c.StartsWith("CalraraTokenKey="))?.Split(';')[0].Substring("CalraraTokenKey=".Length)
                : null;
        }

        [Fact]
        public async Task A_known_token_key_signs_in_from_header_cookie_or_query_and_the_cookie_keeps_the_session()
        {
            // The same encoded key is sent as a header, as a cookie and as a query parameter; each
            // way must sign in and hand back a token cookie.
            var token = ExampleHost.EncodeToken("alice-token-key");
            var ways = new Action<HttpRequestMessage>[]
            {
                r => r.Headers.Add("CalraraTokenKey", token),
                r => r.Headers.Add("Cookie", "CalraraTokenKey=" + token),
                r => r.RequestUri = new Uri(r.RequestUri.OriginalString + "?CalraraTokenKey=" + token, UriKind.Relative)
            };

            foreach (var way in ways)
            {
                var (response, identity) = await GetContextAsync(way);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("alice@example.com", identity);

                // The cookie value from the first response must sign in on its own, and the second
                // response must not set the cookie again.
                var session = TokenCookie(response);
                Assert.False(string.IsNullOrEmpty(session));
                var (again, againIdentity) = await GetContextAsync(r => r.Headers.Add("Cookie", "CalraraTokenKey=" + session));
                Assert.Equal("alice@example.com", againIdentity);
                Assert.Null(TokenCookie(again));
            }
        }

        [Fact]
        public async Task An_unknown_token_key_is_refused_or_redirected_to_the_login_url()
        {
            // The host does not know this key; the same request is refused as a plain call but
            // redirected once it carries a browser User-Agent.
            var token = ExampleHost.EncodeToken("unknown-token-key");

            var (refused, _) = await GetContextAsync(r => r.Headers.Add("CalraraTokenKey", token));
            var (redirected, _) = await GetContextAsync(r =>
            {
                r.Headers.Add("CalraraTokenKey", token);
                r.Headers.UserAgent.ParseAdd("Mozilla/5.0");
            });

            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
            Assert.Equal(HttpStatusCode.Redirect, redirected.StatusCode);
            // The redirect goes to the login url with a redirectUrl query parameter.
            Assert.StartsWith("https://127.0.0.1:5080/auth/login?redirectUrl=", redirected.Headers.Location.ToString());
        }

        [Fact]
        public async Task App_credentials_sign_in_app_only()
        {
            // ClientId and ClientSecret sign in with the client id as identity and, unlike
            // token-key sign-in, set no token cookie; a wrong secret gets 401.
            var (signedIn, identity) = await GetContextAsync(r =>
            {
                r.Headers.Add("ClientId", AppClientId);
                r.Headers.Add("ClientSecret", "example-app-secret");
            });
            var (wrongSecret, _) = await GetContextAsync(r =>
            {
                r.Headers.Add("ClientId", AppClientId);
                r.Headers.Add("ClientSecret", "wrong");
            });

            Assert.Equal(AppClientId, identity);
            Assert.Null(TokenCookie(signedIn));
            Assert.Equal(HttpStatusCode.Unauthorized, wrongSecret.StatusCode);
        }

        [Fact]
        public async Task Anonymous_access_follows_the_app_route_of_the_referer_or_app_instance()
        {
            // A referer under the public route and an AppInstanceId header both yield the
            // Anonymous identity, while a referer under another route gets 401.
            var (byReferer, refererIdentity) = await GetContextAsync(r => r.Headers.Referrer = new Uri("https://portal.example.com/public/page"));
            var (byAppInstance, appInstanceIdentity) = await GetContextAsync(r => r.Headers.Add("AppInstanceId", "2b7c9d1e-3f4a-4b5c-8d6e-7f8091a2b3c4"));
            var (otherPage, _) = await GetContextAsync(r => r.Headers.Referrer = new Uri("https://portal.example.com/private/page"));

            Assert.Equal("Anonymous", refererIdentity);
            Assert.Equal("Anonymous", appInstanceIdentity);
            Assert.Equal(HttpStatusCode.Unauthorized, otherPage.StatusCode);
        }

        [Fact]
        public async Task The_encrypted_token_round_trips_and_needs_a_passphrase()
        {
            using var scope = (await ExampleHost.ServicesAsync()).CreateScope();
            var provider = scope.ServiceProvider.GetRequiredService<IEncryptionUserTokenProvider>();

            // Inside a service scope with no signed-in request, the provider's own token
            // round-trips through encryption with the AppOnly token key.
            Assert.Equal("AppOnly", provider.GetDecryptedToken(provider.GetEncryptedToken()).TokenKey);

            // Built directly with default encryption settings, so no passphrase is set; encrypting
            // and decrypting must both throw, and Assert.Throws<Exception> requires exactly
            // Exception, not a subclass.
            var withoutPassphrase = new CalraraUserTokenProvider(new HttpContextAccessor(), new StaticOptionsMonitor<CalraraEncryptionSettings>(new CalraraEncryptionSettings()),
                scope.ServiceProvider.GetRequiredService<ICalraraRequestContext>(), scope.ServiceProvider.GetRequiredService<ICalraraAuthenticationContext>(), NullLogger<CalraraUserTokenProvider>.Instance);
            Assert.Contains("Passphrase", Assert.Throws<Exception>(() => withoutPassphrase.GetEncryptedToken()).Message);
            Assert.Contains("Passphrase", Assert.Throws<Exception>(() => withoutPassphrase.GetDecryptedToken("token")).Message);
        }

        [Fact]
        public async Task A_role_policy_allows_a_member_and_the_extension_policy_an_app_only()
        {
            // Local functions add each caller's credentials. The role route admits the first user
            // but answers 403 to the second, and the extension route admits the app credentials
            // but answers 403 to a signed-in user.
            void Alice(HttpRequestMessage r) => r.Headers.Add("CalraraTokenKey", ExampleHost.EncodeToken("alice-token-key"));
            void Bob(HttpRequestMessage r) => r.Headers.Add("CalraraTokenKey", ExampleHost.EncodeToken("bob-token-key"));
            void App(HttpRequestMessage r)
            {
                r.Headers.Add("ClientId", AppClientId);
                r.Headers.Add("ClientSecret", "example-app-secret");
            }

            Assert.Equal(HttpStatusCode.OK, (await GetContextAsync(Alice, "/api/caller/role")).Response.StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await GetContextAsync(Bob, "/api/caller/role")).Response.StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await GetContextAsync(App, "/api/caller/extension")).Response.StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await GetContextAsync(Alice, "/api/caller/extension")).Response.StatusCode);
        }
    }
}
