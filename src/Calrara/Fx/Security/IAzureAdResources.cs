using System.Collections.Generic;

namespace Calrara.Fx.Security
{
    /// <summary>
    /// Azure AD resources the services use.
    /// </summary>
    public interface IAzureAdResources
    {
        /// <summary>
        /// Resources every authenticated user must get an access token for.
        /// </summary>
        IList<string> GetPrimaryResources();
    }
}
