/*
 * Middleware that copies the incoming request's path, absolute URL, referer, user agent and query
 * into the request context provider. It also sets the language, the debug flag and Brotli support,
 * then calls the next middleware.
 */
using Calrara.Fx.Models.Language;
using Calrara.Fx.NetCore.WebApp.Services;
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.Middlewares
{
    /// <summary>
    /// Fills the scoped request context from the incoming request before the rest of the pipeline runs.
    /// </summary>
    internal class CalraraHttpRequestMiddleware : IMiddleware
    {
        internal const string DebugParameter = "debug";
        internal const string LanguageParameter = "lang";

        private ICalraraRequestContextProvider RequestContextProvider { get; }

        public CalraraHttpRequestMiddleware(ICalraraRequestContextProvider requestContextProvider)
        {
            RequestContextProvider = requestContextProvider;
        }

        public async Task InvokeAsync(HttpContext context, RequestDelegate next)
        {
            var request = context.Request;

            RequestContextProvider.SetPath(request.Path.ToString());
            RequestContextProvider.SetAbsoluteUrl(request.GetAbsoluteUrl(null, request.QueryString.ToString()));
            RequestContextProvider.SetReferer(context.GetCalraraParameter(Constants.Parameters.Referer));
            RequestContextProvider.SetUserAgent(request.Headers.UserAgent.ToString());
            // Keys are unique in the request's query collection; a repeated key's values are
            // joined by StringValues.ToString, so "a=1&a=2" gives "a" mapped to "1,2".
            RequestContextProvider.SetQuery(new CalraraQueryString(request.QueryString.ToString(), request.Query.ToDictionary(q => q.Key, q => q.Value.ToString())));

            var lang = context.GetCalraraParameter(LanguageParameter);
            // Dashes are dropped and case is ignored before matching a LanguageTag name, so
            // "en-US" is tried as "enUS"; an unmatched value leaves the language unset.
            if (lang.IsNotNull() && Enum.TryParse<LanguageTag>(lang.Replace("-", string.Empty), true, out var languageTag))
                RequestContextProvider.SetLang(languageTag);

            var debug = context.GetCalraraParameter(DebugParameter);
            // Debug is on for "1" and for "true" in any casing.
            RequestContextProvider.SetDebug(debug.Is("1") || string.Equals(debug, "true", StringComparison.OrdinalIgnoreCase));
            // A plain substring test on Accept-Encoding: "gzip, deflate, br" turns Brotli on.
            RequestContextProvider.SetBrotli(request.Headers.AcceptEncoding.ToString().Contains("br"));

            await next(context);
        }
    }
}
