namespace Calrara.Fx.Http.Common.RequestConfiguration
{
    /// <summary>
    /// Supplies a configuration for outgoing HTTP requests.
    /// </summary>
    public interface IHttpRequestConfiguration<TConfiguration>
    {
        /// <summary>
        /// Builds the configuration for a request.
        /// </summary>
        HttpRequestConfiguration GetRequestConfig();
    }
}
