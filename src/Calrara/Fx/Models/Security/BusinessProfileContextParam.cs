using System;

namespace Calrara.Fx.Models.Security
{
    /// <summary>
    /// Permission context data of a business profile.
    /// </summary>
    public class BusinessProfileContextParam
    {
        /// <summary>
        /// Id of the business profile.
        /// </summary>
        public Guid ProfileId { get; set; }
    }
}
