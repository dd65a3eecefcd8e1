using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.Options;
using Calrara.Fx.NetCore.ApplicationInsights;
using Calrara.Fx.Models.ApplicationInsights;
using Calrara.Fx.Utilities;
using System;
using System.Linq;

namespace Calrara.Fx.NetCore.WebApp.ApplicationInsights
{
  /// <summary>
  /// Custom telemetry processor created by Calrara. Filters unnecessary telemetry from App Insights and provides configuration.
  /// </summary>
  class CalraraTelemetryProcessor : CalraraTelemetryProcessorBase<ApplicationInsightsWebAppOptions>, ITelemetryProcessor
  {
    private IOptionsMonitor<ApplicationInsightsWebAppOptions> Options { get; }
    private ApplicationInsightsWebAppOptions DefaultOptions { get; } = new ApplicationInsightsWebAppOptions();

    public CalraraTelemetryProcessor(IOptionsMonitor<ApplicationInsightsWebAppOptions> options, ITelemetryProcessor next) : base(next)
    {
      Options = options;
    }

    protected override ApplicationInsightsWebAppOptions GetOptionsToUse()
    {
      var optionsToUse = Options.CurrentValue;

      // Once ValidUntilUTC has passed, the configured options are dropped and the built-in
      // defaults apply. A null ValidUntilUTC means the options never expire.
      if (optionsToUse.ValidUntilUTC.IsNotNull() && DateTime.UtcNow > optionsToUse.ValidUntilUTC)
      {
        optionsToUse = DefaultOptions;
      }

      return optionsToUse;
    }

    /// <summary>
    /// Only request telemetry can be excluded here. A request is kept if it took at least the
    /// threshold or its status code is listed. For example, with a 2000 ms threshold, a 1500 ms
    /// request returning 200 is dropped unless 200 is listed.
    /// </summary>
    protected override bool ShouldExcludeTelemetry(ITelemetry item, ApplicationInsightsWebAppOptions options)
    {
      var shouldExcludeItem = false;

      // Custom logic for filtering event request telemetry to get more value out of Application Insights
      // By default all requests are filtered out 
      if (item is RequestTelemetry request)
      {
        // Any request that takes longer than the threshold should be included
        if (request.Duration.TotalMilliseconds < options.IncludeAnyRequestTakingLongerThan)
        {
          // Configure custom reasons by adding to the list
          if (!options.IncludeRequestsHttpStatus.Any((x) => x.ToString() == request.ResponseCode))
          {
            shouldExcludeItem = true;
          }
        }
      }
      return shouldExcludeItem;
    }
  }
}
