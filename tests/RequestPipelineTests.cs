/*
 * Checks the request pipeline of the shared example host. It covers the request context reported
 * by the caller controller, CORS preflights, the frame-ancestors policy header and the session
 * cache state cookie. The telemetry test needs no host. It feeds items to a
 * CalraraTelemetryProcessor whose next processor only collects what it is passed.
 */
using System.Net;
using Calrara.Fx.Models.ApplicationInsights;
using Calrara.Fx.NetCore.WebApp.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Calrara.Fx.NetCore.WebApp.Tests
{
    public class RequestPipelineTests
    {
        [Fact]
        public async Task Request_and_scoped_contexts_hold_the_request_values()
        {
            using var client = await ExampleHost.ClientAsync("alice-token-key");
            var profileId = Guid.NewGuid();
            // The debug flag and the business profile id come only from the query string. The
            // referrer, user agent and br encoding headers feed the other expected values.
            var request = new HttpRequestMessage(HttpMethod.Get, $"/api/caller/context?debug=true&BusinessProfileId={profileId}");
            request.Headers.Referrer = new Uri("https://portal.example.com/page");
            request.Headers.UserAgent.ParseAdd("probe/1.0");
            request.Headers.AcceptEncoding.ParseAdd("br");

            var context = JObject.Parse(await (await client.SendAsync(request)).Content.ReadAsStringAsync());

            Assert.Equal("/api/caller/context", (string)context["path"]);
            // The absolute URL is expected to be rebuilt from the host's base address with the
            // full original query.
            Assert.Equal($"{ExampleHost.BaseAddress}/api/caller/context?debug=true&BusinessProfileId={profileId}", (string)context["absoluteUrl"]);
            Assert.Equal("https://portal.example.com/page", (string)context["referer"]);
            Assert.Equal("probe/1.0", (string)context["userAgent"]);
            Assert.True((bool)context["isDebug"]);
            Assert.True((bool)context["brotli"]);
            Assert.Equal(profileId.ToString(), (string)context["query"]["BusinessProfileId"]);
            // The same id is expected twice: raw in the query map and parsed as a Guid.
            Assert.Equal(profileId, (Guid)context["businessProfileId"]);
            Assert.Equal("alice@example.com", (string)context["identity"]);
        }

        [Fact]
        public async Task Cors_preflight_is_answered_for_a_listed_origin_only()
        {
            using var client = await ExampleHost.ClientAsync();

            // An OPTIONS request that carries Origin and Access-Control-Request-Method is a CORS
            // preflight. Only an allowed origin gets the allow-origin header back.
            async Task<HttpResponseMessage> Preflight(string origin)
            {
                var request = new HttpRequestMessage(HttpMethod.Options, "/api/readiness");
                request.Headers.Add("Origin", origin);
                request.Headers.Add("Access-Control-Request-Method", "GET");
                return await client.SendAsync(request);
            }

            var allowed = await Preflight("https://portal.example.com");
            var other = await Preflight("https://other.example.org");

            Assert.Equal("https://portal.example.com", allowed.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.False(other.Headers.Contains("Access-Control-Allow-Origin"));
            // A listed origin with a scheme allows neither another scheme nor another port of its host.
            Assert.False((await Preflight("http://portal.example.com")).Headers.Contains("Access-Control-Allow-Origin"));
            Assert.False((await Preflight("https://portal.example.com:8443")).Headers.Contains("Access-Control-Allow-Origin"));
        }

        [Fact]
        public async Task Responses_carry_the_frame_ancestors_policy()
        {
            using var client = await ExampleHost.ClientAsync();

            var response = await client.GetAsync("/api/readiness");

            Assert.Equal("frame-ancestors 'self' localhost:* https://portal.example.com", response.Headers.GetValues("Content-Security-Policy").Single());
        }

        [Fact]
        public async Task Expired_session_cache_state_is_deleted_and_fresh_state_kept()
        {
            using var client = await ExampleHost.ClientAsync();

            async Task<string> SetCookieFor(DateTime modifiedAt)
            {
                // The state JSON holds one item with a cache key hash and its ModifiedAt time in
                // round-trip format. It is escaped so it fits in a cookie value.
                var state = Uri.EscapeDataString($"{{\"Items\":[{{\"CacheKeyHashes\":[\"hash\"],\"ModifiedAt\":\"{modifiedAt:O}\"}}]}}");
                var request = new HttpRequestMessage(HttpMethod.Get, "/api/readiness");
                request.Headers.Add("Cookie", "calrarasessioncachestate1=" + state);
                var response = await client.SendAsync(request);
                // The response must carry exactly one Set-Cookie for this cookie name, otherwise
                // Single throws.
                return response.Headers.GetValues("Set-Cookie").Single(c => c.StartsWith("calrarasessioncachestate1="));
            }

            // State modified five minutes ago is expected to count as expired, while state
            // modified now is kept.
            var expired = await SetCookieFor(DateTime.UtcNow.AddMinutes(-5));
            var fresh = await SetCookieFor(DateTime.UtcNow);

            // An empty value means the cookie is deleted.
            Assert.StartsWith("calrarasessioncachestate1=;", expired);
            Assert.Contains("hash", Uri.UnescapeDataString(fresh));
            // A deleted cookie carries an epoch expiry date. Its absence shows the fresh cookie
            // was written again rather than removed.
            Assert.DoesNotContain("1970", fresh);
            // The cookie domain matches the host the client called.
            Assert.Contains("domain=127.0.0.1;", fresh);
        }

        [Fact]
        public void Telemetry_keeps_slow_or_listed_requests_until_the_options_expire()
        {
            // Requests that take longer than 100 ms or return status 500 are kept. The options
            // carry no expiry yet.
            var options = new ApplicationInsightsWebAppOptions { IncludeAnyRequestTakingLongerThan = 100, IncludeRequestsHttpStatus = new List<int> { 500 } };
            var kept = new List<ITelemetry>();
            var processor = new CalraraTelemetryProcessor(new StaticOptionsMonitor<ApplicationInsightsWebAppOptions>(options), new Collector(kept));

            RequestTelemetry Request(int milliseconds, string status) => new RequestTelemetry { Duration = TimeSpan.FromMilliseconds(milliseconds), ResponseCode = status };
            var slow = Request(200, "200");
            var listed = Request(50, "500");
            var trace = new TraceTelemetry("trace");
            // Worked case: 200 ms with status 200 is kept as slow, and 50 ms with 500 is kept as
            // listed. 50 ms with 200 is dropped, and the trace, which is not a request, passes
            // through.
            foreach (var item in new ITelemetry[] { slow, listed, Request(50, "200"), trace })
                processor.Process(item);

            Assert.Equal(new ITelemetry[] { slow, listed, trace }, kept);

            // Once ValidUntilUTC is in the past, even a request that is both slow and listed is
            // dropped.
            options.ValidUntilUTC = DateTime.UtcNow.AddMinutes(-1);
            kept.Clear();
            processor.Process(Request(200, "500"));
            Assert.Empty(kept);
        }

        /// <summary>
        /// The next processor in the chain, which records every item it is handed.
        /// </summary>
        private class Collector(List<ITelemetry> kept) : ITelemetryProcessor
        {
            public void Process(ITelemetry item) => kept.Add(item);
        }
    }
}
