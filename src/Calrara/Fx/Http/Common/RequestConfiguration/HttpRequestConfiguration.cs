using System.Collections.Generic;

namespace Calrara.Fx.Http.Common.RequestConfiguration
{
    /// <summary>
    /// Settings applied to an outgoing HTTP request.
    /// </summary>
    public class HttpRequestConfiguration
    {
        /// <summary>
        /// Headers to add to the request.
        /// </summary>
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();
    }
}
