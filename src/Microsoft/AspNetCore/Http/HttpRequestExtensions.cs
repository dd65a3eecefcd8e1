/*
 * Rebuilds URLs from the current request and reads a named parameter from several request sources.
 * GetCalraraParameter checks the query string first. Next it checks a cookie chosen by the Accept
 * header and parsed by GetCtxParametersFromCookie. Last it checks a header, stopping at the first
 * non-empty value.
 */
using System;
using System.Buffers.Text;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using Microsoft.AspNetCore.Http;

namespace Microsoft.AspNetCore.Http
{
    public static class HttpRequestExtensions
    {
        public static string GetAbsoluteUrl(this HttpRequest request, string path = null, string queryString = null)
        {
            var uri = new UriBuilder();
            uri.Scheme = request.Scheme;
            uri.Host = request.Host.Host;

            if (request.Host.Port.HasValue)
            {
                uri.Port = request.Host.Port.Value;
            }

            // A null path uses the request's own path. A null queryString leaves the query empty,
            // so a request with path /a and query ?x=1 gives a URL ending in /a with no query.
            if (path == null)
            {
                uri.Path = request.Path.ToString();
            }
            else
            {
                uri.Path = path;
            }

            if (queryString is object)
            {
                uri.Query = queryString;
            }

            return uri.Uri.ToString();
        }

        public static string GetCalraraParameter(this HttpRequest request, string key)
        {
            // Get value from query parameters
            var queryStringExist = request.Query;
            string value = GetQueryStringValue(key, queryStringExist);

            // If value is null or empty, get from cookie
            if (string.IsNullOrEmpty(value))
            {
                var ctxFromCookie = GetCtxParametersFromCookie(request);
                // This is reached only when the query string gave null or an empty value.
                var ctxKey = key.ToLowerInvariant();
                if (ctxFromCookie[ctxKey].IsNotNull())
                {
                    value = ctxFromCookie[ctxKey];
                }
            }
            // Checked only when the query and the cookie both gave nothing. Multiple header values
            // come back joined with commas.
            if (string.IsNullOrEmpty(value) && request.Headers.ContainsKey(key))
            {
                value = request.Headers[key];
            }

            return value;
        }

        public static string GetCurrentRequestUrl(this HttpRequest request)
        {
            UriBuilder uri = new UriBuilder();
            // The scheme is always HTTPS here, whatever the incoming scheme. Unlike GetAbsoluteUrl
            // without arguments, the query is kept.
            uri.Scheme = Uri.UriSchemeHttps;
            uri.Host = request.Host.Host;
            if (request.Host.Port.HasValue)
                uri.Port = request.Host.Port.Value;
            uri.Path = request.Path.ToString();
            uri.Query = request.QueryString.ToString();
            return uri.Uri.ToString();
        }

        internal static NameValueCollection GetCtxParametersFromCookie(this HttpRequest request)
        {
            // Get ctx parameters from cookie
            var parameters = new NameValueCollection();
            if (request.Headers["Accept"].IsNotNull())
            {
                {
                    if (request.Headers["Accept"].ToString().Contains("omniarequestctx/"))
                    {
                        var acceptHeader = request.Headers["Accept"].ToString();
                        // The cookie name is all the text after the last occurrence of the marker
                        // in the Accept header, up to the end of the header.
                        var mediaTypeName = acceptHeader.Substring(acceptHeader.LastIndexOf("omniarequestctx/") + "omniarequestctx/".Length);
                        if (mediaTypeName.IsNotNull())
                        {
                            if (request.Cookies.ContainsKey(mediaTypeName) && request.Cookies[mediaTypeName].IsNotNull())
                            {
                                var cookieValue = HttpUtility.UrlDecode(request.Cookies[mediaTypeName]);
                                // The decoded cookie is a '|'-separated list of name=value pairs,
                                // and entries without '=' are skipped. For example, 'a=1|b=2|c'
                                // yields a=1 and b=2.
                                var valuePairs = cookieValue.Split("|");
                                foreach (var pair in valuePairs)
                                {
                                    if (pair.Contains("="))
                                    {
                                        var name = pair.Split("=")?[0];
                                        var value = pair.Split("=")?[1];
                                        // NameValueCollection.Add keeps repeats, so the indexer
                                        // reads back a name that appears twice as its values
                                        // joined by a comma.
                                        parameters.Add(name, value);
                                    }
                                }
                            }
                        }
                    }
                }
            }

                return parameters;
        }

        private static string GetQueryStringValue(string key, IQueryCollection queryStrings)
        {
            string value = "";
            if (queryStrings is object)
            {
                // With no matching key, FirstOrDefault yields a default pair whose value converts
                // to null, so the caller's empty check covers both kinds of miss.
                value = queryStrings.FirstOrDefault(kv => string.Compare(kv.Key.ToLowerInvariant(), key.ToLowerInvariant(), true) == 0).Value;
            }

            return value;
        }
    }
}
