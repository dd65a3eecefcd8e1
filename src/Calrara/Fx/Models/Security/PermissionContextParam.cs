using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Calrara.Fx.Models.Security
{
    /// <summary>
    /// Context of a permission change, e.g. the business profile or app instance it applies to.
    /// </summary>
    public class PermissionContextParam
    {
        /// <summary>
        /// The context's members as sent (e.g. profileId, appInstanceId), kept so that the context
        /// can be cast to its business-profile or app-instance form.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
