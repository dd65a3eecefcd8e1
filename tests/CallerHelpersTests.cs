/*
 * xUnit tests that call CallerController through a client signed in with a user token key. Each
 * test checks the effect of one library piece on the response. The Swagger test runs no host: it
 * builds its own service collection and reads the generated document directly.
 */
using Calrara.Fx.NetCore.WebApp.Filters;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json.Linq;
using Swashbuckle.AspNetCore.Swagger;
using Xunit;

namespace Calrara.Fx.NetCore.WebApp.Tests
{
    public class CallerHelpersTests
    {
        /// <summary>
        /// Uses a new signed-in client for every call. prepare can add headers to the request
        /// before it is sent.
        /// </summary>
        private static async Task<HttpResponseMessage> GetAsync(string url, Action<HttpRequestMessage> prepare = null)
        {
            using var client = await ExampleHost.ClientAsync("alice-token-key");
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            prepare?.Invoke(request);
            return await client.SendAsync(request);
        }

        [Fact]
        public async Task The_business_profile_filter_passes_known_profiles_and_empty_ones_only_when_accepted()
        {
            // Sends the profile id in the BusinessProfileId header and returns the body text,
            // which is JSON for a refusal.
            async Task<string> Call(string url, Guid profileId) => await (await GetAsync(url, r => r.Headers.Add("BusinessProfileId", profileId.ToString()))).Content.ReadAsStringAsync();

            var known = new Guid("9958a345-e919-4f57-b82d-671bb66f0c18");
            Assert.Equal("profile", await Call("/api/caller/profile", known));
            // A second call with the same known id must pass as well.
            Assert.Equal("profile", await Call("/api/caller/profile", known));
            // Guid.Empty passes only on the route declared with acceptEmpty: true.
            Assert.Equal("profile", await Call("/api/caller/profile/empty", Guid.Empty));
            // A random unknown id and Guid.Empty on the strict route are both refused. The refusal
            // shows in the JSON body as success false and code 400.
            foreach (var refused in new[] { await Call("/api/caller/profile", Guid.NewGuid()), await Call("/api/caller/profile", Guid.Empty) })
            {
                var error = JObject.Parse(refused);
                Assert.False((bool)error["success"]);
                Assert.Equal(400, (int)error["code"]);
            }
        }

        [Fact]
        public async Task A_cached_response_is_public_for_a_year_once_the_client_hash_matches()
        {
            // "stale" cannot match, so this call gets no-cache. It also stores the HashModel whose
            // ResultHash the next line reads.
            var stale = await GetAsync("/api/caller/cached?hash=stale");
            var hash = CallerController.Bag.Values.OfType<CallerController.HashModel>().Single().ResultHash;
            // Sending the stored hash back makes the response public with a max age of 365 days.
            var current = await GetAsync("/api/caller/cached?hash=" + hash);

            Assert.True(stale.Headers.CacheControl.NoCache);
            Assert.True(current.Headers.CacheControl.Public);
            Assert.Equal(TimeSpan.FromDays(365), current.Headers.CacheControl.MaxAge);
        }

        [Fact]
        public async Task An_outgoing_call_carries_the_incoming_referer()
        {
            // The Referrer set on the incoming request must arrive on the controller's outgoing
            // call and come back as its body.
            var response = await GetAsync("/api/caller/outgoing", r => r.Headers.Referrer = new Uri("https://portal.example.com/news"));

            Assert.Equal("https://portal.example.com/news", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public void The_swagger_document_lists_the_optional_token_header()
        {
            // The hand-made environment fills the IWebHostEnvironment registration that the
            // Swagger generator resolves, since no host runs here.
            var services = new ServiceCollection().AddLogging().AddSingleton<IWebHostEnvironment>(new TestEnvironment());
            // Adds the test assembly as an application part so CallerController's routes reach the
            // Swagger document.
            services.AddControllers().AddApplicationPart(typeof(CallerController).Assembly);
            services.AddSwaggerGen(options =>
            {
                options.SwaggerDoc("v1", new OpenApiInfo { Title = "caller", Version = "v1" });
                options.OperationFilter<CalraraSwaggerOperationFilter>();
            });

            var document = services.BuildServiceProvider().GetRequiredService<ISwaggerProvider>().GetSwagger("v1");

            // CalraraSwaggerOperationFilter adds CalraraTokenKey to the role operation as a header
            // parameter that is not required.
            var parameter = document.Paths["/api/caller/role"].Operations[OperationType.Get].Parameters.Single(p => p.Name == "CalraraTokenKey");
            Assert.Equal(ParameterLocation.Header, parameter.In);
            Assert.False(parameter.Required);
        }

        [Fact]
        public async Task Request_helpers_read_route_query_and_header_in_that_order()
        {
            // Filled by Call each time, so the first response's ETag can still be checked after
            // Call returns.
            HttpResponseMessage etagResponse = null;
            async Task<JObject> Call(string query, Action<HttpRequestMessage> prepare = null)
            {
                etagResponse = await GetAsync("/api/caller/parameter/fromRoute" + query, prepare);
                return JObject.Parse(await etagResponse.Content.ReadAsStringAsync());
            }

            // key is set in both the route and the query, and the route value wins. The
            // If-None-Match "v0" comes back as requestEtag.
            var byRoute = await Call("?key=fromQuery&name=p", r => r.Headers.IfNoneMatch.ParseAdd("\"v0\""));
            Assert.Equal("\"v1\"", etagResponse.Headers.ETag.Tag);
            // p is set in both the query and a header, and the query value wins.
            var byQuery = await Call("?name=p&p=fromQuery", r => r.Headers.Add("p", "fromHeader"));
            // With p only in a header, the header value is used.
            var byHeader = await Call("?name=p", r => r.Headers.Add("p", "fromHeader"));

            Assert.Equal("fromRoute", (string)byRoute["route"]);
            Assert.Equal(new[] { "fromQuery", "fromHeader" }, new[] { byQuery, byHeader }.Select(r => (string)r["named"]));
            // AbsoluteUrl is built on the client's base address and leaves out the query string.
            Assert.Equal($"{ExampleHost.BaseAddress}/api/caller/parameter/fromRoute", (string)byRoute["absoluteUrl"]);
            Assert.Equal($"https://127.0.0.1:{new Uri(ExampleHost.BaseAddress).Port}/api/caller/parameter/fromRoute?key=fromQuery&name=p", (string)byRoute["currentUrl"]);
            Assert.Equal("\"v0\"", (string)byRoute["requestEtag"]);
        }

        /// <summary>
        /// Minimal environment for the Swagger test: Production, both roots at the output folder,
        /// and no file providers.
        /// </summary>
        private class TestEnvironment : IWebHostEnvironment
        {
            public string ApplicationName { get; set; } = typeof(CallerController).Assembly.GetName().Name;
            public string EnvironmentName { get; set; } = Environments.Production;
            public string WebRootPath { get; set; } = AppContext.BaseDirectory;
            public string ContentRootPath { get; set; } = AppContext.BaseDirectory;
            public Microsoft.Extensions.FileProviders.IFileProvider WebRootFileProvider { get; set; }
            public Microsoft.Extensions.FileProviders.IFileProvider ContentRootFileProvider { get; set; }
        }
    }
}
