/*
 * Adds a message handler to every client pipeline that IHttpClientFactory builds. On each send,
 * the handler looks up TConfiguration in the services of the HTTP request currently being served.
 * It then copies the headers of that configuration's request config onto the outgoing message.
 * Configure wraps the next builder action and appends the handler after that action runs.
 */
using Calrara.Fx.Http.Common.RequestConfiguration;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.Http
{
    /// <summary>
    /// Puts a handler into every client built by IHttpClientFactory that adds the headers of the
    /// request configuration, resolved from the services of the HTTP request being served.
    /// </summary>
    internal class HttpRequestConfigurationHandlerFilter<TConfiguration> : IHttpMessageHandlerBuilderFilter
        where TConfiguration : class, IHttpRequestConfiguration<TConfiguration>
    {
        private IHttpContextAccessor HttpContextAccessor { get; }

        public HttpRequestConfigurationHandlerFilter(IHttpContextAccessor httpContextAccessor)
        {
            HttpContextAccessor = httpContextAccessor;
        }

        public Action<HttpMessageHandlerBuilder> Configure(Action<HttpMessageHandlerBuilder> next)
        {
            return builder =>
            {
                // Runs the rest of the chain first, so this handler is appended after the handlers
                // added there.
                next(builder);
                builder.AdditionalHandlers.Add(new HeadersHandler(HttpContextAccessor));
            };
        }

        private class HeadersHandler : DelegatingHandler
        {
            private IHttpContextAccessor HttpContextAccessor { get; }

            public HeadersHandler(IHttpContextAccessor httpContextAccessor)
            {
                HttpContextAccessor = httpContextAccessor;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Null when there is no current HTTP request, when TConfiguration is not
                // registered or when it yields no config; in those cases the message goes out
                // unchanged.
                var configuration = HttpContextAccessor.HttpContext?.RequestServices.GetService<TConfiguration>()?.GetRequestConfig();
                if (configuration != null)
                {
                    foreach (var header in configuration.Headers)
                    {
                        // Removing first makes the config's value replace any existing header of
                        // the same name instead of adding a second value.
                        request.Headers.Remove(header.Key);
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
