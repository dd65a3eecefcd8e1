/*
 * Calls the feature controller's target endpoints on the shared example host as a signed-in user.
 * It checks that a repeated resolver type is answered once, and that an unknown type fails with an
 * error naming that type and the service id.
 */
using System.Reflection;
using Calrara.Fx.NetCore.WebApp.Controllers;
using Microsoft.AspNetCore.Mvc;
using Calrara.Fx.Example;
using Xunit;

namespace Calrara.Fx.NetCore.WebApp.Tests
{
    public class FeatureTargetTests
    {
        private const string Resolver = "Calrara.Fx.Example.SiteFeatureTargetResolver";
        /// <summary>
        /// The route is read from the controller's own attribute, so the tests follow any change to
        /// that route.
        /// </summary>
        private static readonly string Api = typeof(CalraraFeatureController).GetCustomAttribute<RouteAttribute>()!.Template;

        [Fact]
        public async Task Targets_and_params_are_answered_once_per_type_from_the_request_values()
        {
            // The resolver type is sent twice but the expected data holds one key, so duplicates
            // collapse. SiteId and Language come from the query, and the expected value joins them
            // as site/language.
            var targets = await SignedInApi.SendAsync("alice", HttpMethod.Post,
                $"/{Api}/targets?targetResolverTypes={Resolver}&targetResolverTypes={Resolver}&SiteId=intranet&Language=sv");
            var parameters = await SignedInApi.SendAsync("alice", HttpMethod.Post,
                $"/{Api}/targets/params?targetResolverTypes={Resolver}&targetResolverTypes={Resolver}");

            Assert.True((bool)targets["success"]);
            Assert.Equal($"{{\"{Resolver}\":\"intranet/sv\"}}", targets["data"].ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal(new[] { "SiteId", "Language" }, parameters["data"][Resolver].Select(p => (string)p["name"]));
        }

        [Theory]
        [InlineData("targets")]
        [InlineData("targets/params")]
        public async Task An_unknown_type_fails_the_request_naming_the_service_id(string endpoint)
        {
            var response = await SignedInApi.SendAsync("alice", HttpMethod.Post,
                $"/{Api}/{endpoint}?targetResolverTypes={Resolver}&targetResolverTypes=System.String");

            Assert.False((bool)response["success"]);
            Assert.Equal(500, (int)response["code"]);
            Assert.Contains($"'System.String' in serviceId '{Program.ServiceId}'", (string)response["errorMessage"]);
        }
    }
}
