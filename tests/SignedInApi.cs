using System.Text;
using Newtonsoft.Json.Linq;

namespace Calrara.Fx.NetCore.WebApp.Tests
{
    /// <summary>
    /// Calls the example's APIs as a signed-in stand-in user and reads the ApiResponse body.
    /// </summary>
    public static class SignedInApi
    {
        public static async Task<JObject> SendAsync(string user, HttpMethod method, string url, string json = null)
        {
            using var client = await ExampleHost.ClientAsync($"{user}-token-key");
            var request = new HttpRequestMessage(method, url);
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await client.SendAsync(request);
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }
    }
}
