using System;

namespace Calrara.Fx.Models.BusinessProfiles
{
    /// <summary>
    /// A business profile.
    /// </summary>
    public class BusinessProfile
    {
        /// <summary>
        /// Id of the business profile.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Multilingual name.
        /// </summary>
        public object Name { get; set; }
    }
}
