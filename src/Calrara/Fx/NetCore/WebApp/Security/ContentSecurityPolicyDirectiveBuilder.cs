/*
 * Accumulates the source list of one Content-Security-Policy directive; each method appends and
 * returns the same builder so calls chain, and duplicate sources are kept.
 */
using System.Collections.Generic;

namespace Calrara.Fx.NetCore.WebApp.Security
{
    /// <summary>
    /// Collects the sources of one Content-Security-Policy directive.
    /// </summary>
    public class ContentSecurityPolicyDirectiveBuilder
    {
        public List<string> Sources { get; } = new List<string>();

        public ContentSecurityPolicyDirectiveBuilder AllowSelf()
        {
            // Quoted, as the CSP keyword requires.
            return Allow(new[] { "'self'" });
        }

        public ContentSecurityPolicyDirectiveBuilder Allow(IEnumerable<string> sources)
        {
            Sources.AddRange(sources);
            return this;
        }
    }
}
