using System.Collections.Generic;

namespace Calrara.Fx.Security
{
    /// <summary>
    /// Access tokens keyed by resource.
    /// </summary>
    public class AccessTokenCollection : Dictionary<string, string>
    {
        /// <summary>
        /// Gets the access token of a resource, or null when there is none.
        /// </summary>
        public string GetAccessTokenByResource(string resource)
        {
            if (resource == null)
            {
                return null;
            }

            return this.TryGetValue(resource, out var accessToken) ? accessToken : null;
        }
    }
}
