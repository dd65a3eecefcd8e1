/*
 * Reads a named request parameter from route values first. When routing data is absent or lacks
 * the key, it falls back to the request-level lookup, which checks the query, then a cookie, then
 * a header.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Microsoft.AspNetCore.Http
{
    public static class HttpContextExtensions
    {
        public static string GetCalraraParameter(this HttpContext context, string key)
        {
            var routeData = context.GetRouteData();
            if (routeData != null && routeData.Values.TryGetValue(key, out object value))
            {
                return value.ToString();
            }
            return context.Request.GetCalraraParameter(key);
        }
    }
}
