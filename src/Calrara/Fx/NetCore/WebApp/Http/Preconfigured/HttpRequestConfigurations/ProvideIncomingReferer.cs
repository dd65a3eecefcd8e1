/*
 * Builds an outgoing HTTP request configuration that copies the current scope's referer parameter
 * into a referer header.
 */
using Calrara.Fx.Contexts.Scoped;
using Calrara.Fx.Http.Common.RequestConfiguration;

namespace Calrara.Fx.NetCore.WebApp.Http.Preconfigured.HttpRequestConfigurations
{
    /// <summary>
    /// Provides incoming referer as a header configuration.
    /// </summary>
    public class ProvideIncomingReferer : IHttpRequestConfiguration<ProvideIncomingReferer>
    {
        private IScopedContextResolver ScopedContextResolver { get; }

        /// <summary>
        /// CTOR.
        /// </summary>
        /// <param name="scopedContextResolver"><see cref="IScopedContextResolver"/></param>
        public ProvideIncomingReferer(IScopedContextResolver scopedContextResolver)
        {
            this.ScopedContextResolver = scopedContextResolver;
        }

        /// <inheritdoc />
        public HttpRequestConfiguration GetRequestConfig()
        {
            // A new configuration per call, so headers never carry over between requests.
            var httpConfig = new HttpRequestConfiguration();

            var referer = this.GetReferer();

            // When the value is missing, the configuration is returned with no headers added.
            if (referer.IsNotNull())
            {
                httpConfig.Headers.Add("referer", referer);
            }

            return httpConfig;
        }

        private string GetReferer()
        {
            // Reads the referer entry from the scoped context resolver, using the same key for
            // both lookups.
            return this.ScopedContextResolver.GetParamValues("referer").GetContextParamStringValue("referer");
        }
    }
}
