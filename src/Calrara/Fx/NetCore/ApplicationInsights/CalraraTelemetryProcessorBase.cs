using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;

namespace Calrara.Fx.NetCore.ApplicationInsights
{
    /// <summary>
    /// Telemetry processor that drops the items its subclass excludes and passes the rest on.
    /// </summary>
    public abstract class CalraraTelemetryProcessorBase<TOptions> : ITelemetryProcessor
    {
        private ITelemetryProcessor Next { get; }

        /// <summary>
        /// Creates the processor with the next processor in the chain.
        /// </summary>
        protected CalraraTelemetryProcessorBase(ITelemetryProcessor next)
        {
            this.Next = next;
        }

        /// <summary>
        /// Passes the item to the next processor unless it is excluded.
        /// </summary>
        public void Process(ITelemetry item)
        {
            var options = this.GetOptionsToUse();
            if (this.ShouldExcludeTelemetry(item, options))
            {
                return;
            }

            this.Next?.Process(item);
        }

        /// <summary>
        /// Gets the options to filter with.
        /// </summary>
        protected abstract TOptions GetOptionsToUse();

        /// <summary>
        /// True when the item should be dropped.
        /// </summary>
        protected abstract bool ShouldExcludeTelemetry(ITelemetry item, TOptions options);
    }
}
