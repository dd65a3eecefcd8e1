/*
 * Checks that the readiness route of the shared example host answers without a token and returns
 * the machine name.
 */
using System.Net;
using Xunit;

namespace Calrara.Fx.NetCore.WebApp.Tests
{
    public class ReadinessTests
    {
        [Fact]
        public async Task Readiness_answers_the_machine_name_anonymously()
        {
            using var client = await ExampleHost.ClientAsync();

            var response = await client.GetAsync("/api/readiness");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The body is the machine name as plain text.
            Assert.Equal(Environment.MachineName, await response.Content.ReadAsStringAsync());
        }
    }
}
