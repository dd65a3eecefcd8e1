/*
 * Turns a CalraraToken into a URL-safe string. A null token gives an empty string; any other token
 * is serialized to JSON with Json.NET and encoded as base64url.
 */
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;

namespace Calrara.Fx.Models.Security
{
    public static class CalraraTokenExtensions
    {
        public static string GetEncodedValue(this CalraraToken calraraToken)
        {
            if (calraraToken.IsNull())
            {
                return string.Empty;
            }

            var tokenJson = JsonConvert.SerializeObject(calraraToken);
            return Base64UrlEncoder.Encode(tokenJson);
        }
    }
}
