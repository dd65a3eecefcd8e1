using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrara.Fx.Models.AppSettings
{
    /// <summary>
    /// Host names of the Calrara services, bound from configuration.
    /// </summary>
    public class CalraraServicesDnsSettings
    {
        /// <summary>
        /// Service id (as text, e.g. "5d6edf8a-3cce-4cce-b834-b94b32763d44") to host name, e.g.
        /// "127.0.0.1:5080". Keyed by string because configuration binding does not support Guid
        /// dictionary keys.
        /// </summary>
        public Dictionary<string, string> ServiceHosts { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Optional custom domains, e.g. "intranet.example.com". A request arriving on one of them
        /// gets service URLs on that domain.
        /// </summary>
        public List<string> CustomDomains { get; set; } = new List<string>();

        /// <summary>
        /// Returns "https://host" or "http://host" for the service, or null for an unknown id.
        /// </summary>
        public string GetServiceDns(Guid serviceId, SchemaPrefix schemaPrefix)
        {
            var host = this.FindHost(serviceId);
            if (string.IsNullOrWhiteSpace(host))
            {
                return null;
            }

            var scheme = schemaPrefix == SchemaPrefix.Http ? "http://" : "https://";
            return scheme + NormalizeDomain(host);
        }

        /// <summary>
        /// Returns this instance, unless the host of <paramref name="requestUrl"/> is one of the
        /// custom domains; then a copy whose service hosts are all that domain.
        /// </summary>
        public CalraraServicesDnsSettings TryReplaceWithCustomDomain(string requestUrl)
        {
            if (string.IsNullOrWhiteSpace(requestUrl) || this.CustomDomains == null || this.CustomDomains.Count == 0)
            {
                return this;
            }

            if (!Uri.TryCreate(requestUrl, UriKind.Absolute, out var requestUri) || string.IsNullOrEmpty(requestUri.Host))
            {
                return this;
            }

            var customDomain = this.CustomDomains
                .Where(domain => !string.IsNullOrWhiteSpace(domain))
                .Select(NormalizeDomain)
                .FirstOrDefault(domain => string.Equals(GetHostPart(domain), requestUri.Host, StringComparison.OrdinalIgnoreCase));

            if (customDomain == null)
            {
                return this;
            }

            var copy = new CalraraServicesDnsSettings
            {
                CustomDomains = new List<string>(this.CustomDomains)
            };

            if (this.ServiceHosts != null)
            {
                foreach (var serviceId in this.ServiceHosts.Keys)
                {
                    copy.ServiceHosts[serviceId] = customDomain;
                }
            }

            return copy;
        }

        private string FindHost(Guid serviceId)
        {
            if (this.ServiceHosts == null)
            {
                return null;
            }

            if (this.ServiceHosts.TryGetValue(serviceId.ToString(), out var host))
            {
                return host;
            }

            // Keys written in another Guid format or casing still match.
            foreach (var serviceHost in this.ServiceHosts)
            {
                if (Guid.TryParse(serviceHost.Key, out var id) && id == serviceId)
                {
                    return serviceHost.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Strips a scheme and anything after the host (and port): "https://a.com/" gives "a.com".
        /// </summary>
        private static string NormalizeDomain(string domain)
        {
            var result = domain.Trim();
            var schemeIndex = result.IndexOf("://", StringComparison.Ordinal);
            if (schemeIndex >= 0)
            {
                result = result.Substring(schemeIndex + 3);
            }

            var pathIndex = result.IndexOf('/');
            if (pathIndex >= 0)
            {
                result = result.Substring(0, pathIndex);
            }

            return result;
        }

        private static string GetHostPart(string domain)
        {
            var portIndex = domain.IndexOf(':');
            return portIndex >= 0 ? domain.Substring(0, portIndex) : domain;
        }
    }
}
