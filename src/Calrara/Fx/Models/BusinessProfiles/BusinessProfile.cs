using System;
using System.Collections.Generic;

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
        /// Multilingual name: language -> text.
        /// </summary>
        public Dictionary<string, string> Name { get; set; }

        /// <summary>
        /// The profile's default language, a key of its multilingual values.
        /// </summary>
        public string DefaultLanguage { get; set; }
    }
}
