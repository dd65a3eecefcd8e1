/*
 * Middleware that builds the Content-Security-Policy header value once, from the options given to
 * its constructor, and sets it on each response before passing the request on.
 */
using Calrara.Fx.NetCore.WebApp.Security;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.Middlewares
{
    /// <summary>
    /// Writes the Content-Security-Policy header from the built options; a directive without
    /// sources is left out.
    /// </summary>
    internal class ContentSecurityPolicyMiddleware : IMiddleware
    {
        private string HeaderValue { get; }

        public ContentSecurityPolicyMiddleware(ContentSecurityPolicyOptions options)
        {
            var directives = new List<(string Name, List<string> Sources)>
            {
                ("default-src", options.Defaults),
                ("script-src", options.Scripts),
                ("style-src", options.Styles),
                ("img-src", options.Images),
                ("font-src", options.Fonts),
                ("media-src", options.Media),
                ("frame-src", options.Frame),
                ("frame-ancestors", options.FrameAncestors)
            };
            // Directives with null or empty sources are dropped; e.g. Defaults ["'self'"] and
            // Scripts ["'self'", "https:"] give "default-src 'self'; script-src 'self' https:".
            HeaderValue = string.Join("; ", directives
                .Where(d => d.Sources != null && d.Sources.Count > 0)
                .Select(d => d.Name + " " + string.Join(" ", d.Sources)));
        }

        public async Task InvokeAsync(HttpContext context, RequestDelegate next)
        {
            // Set before next runs, since headers can no longer change once the response has
            // started.
            if (HeaderValue.IsNotNull())
                context.Response.Headers["Content-Security-Policy"] = HeaderValue;
            await next(context);
        }
    }
}
