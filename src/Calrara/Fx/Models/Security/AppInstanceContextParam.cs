using System;

namespace Calrara.Fx.Models.Security
{
    /// <summary>
    /// Permission context data of an app instance.
    /// </summary>
    public class AppInstanceContextParam
    {
        /// <summary>
        /// Id of the app instance.
        /// </summary>
        public Guid AppInstanceId { get; set; }
    }
}
