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
            using var client = await ExampleHost.ClientAsync();
            var token = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{{\"TokenKey\":\"{user}-token-key\"}}")).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var request = new HttpRequestMessage(method, url);
            request.Headers.Add("CalraraTokenKey", token);
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await client.SendAsync(request);
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }
    }
}
