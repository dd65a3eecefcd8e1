using System;
using System.Collections.Generic;

namespace Calrara.Fx.Models.ApplicationInsights
{
    /// <summary>
    /// Decides which request telemetry the web app sends to Application Insights.
    /// </summary>
    public class ApplicationInsightsWebAppOptions
    {
        /// <summary>
        /// After this time (UTC) the configured options are ignored and the defaults apply. Null
        /// means they never expire.
        /// </summary>
        public DateTime? ValidUntilUTC { get; set; }

        /// <summary>
        /// Requests taking at least this many milliseconds are always kept.
        /// </summary>
        public int IncludeAnyRequestTakingLongerThan { get; set; } = 2000;

        /// <summary>
        /// HTTP status codes (e.g. 500) whose requests are always kept.
        /// </summary>
        public List<int> IncludeRequestsHttpStatus { get; set; } = new List<int>();
    }
}
