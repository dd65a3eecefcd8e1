using System;
using System.Collections.Generic;

namespace Calrara.Fx.Models.Apps
{
    /// <summary>
    /// An instance of an app within a business profile.
    /// </summary>
    public class AppInstance
    {
        /// <summary>
        /// Id of the app instance.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Business profile that owns the app instance.
        /// </summary>
        public Guid BusinessProfileId { get; set; }

        /// <summary>
        /// Multilingual title: language -> text.
        /// </summary>
        public Dictionary<string, string> Title { get; set; }
    }
}
