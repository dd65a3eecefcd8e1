using System;

namespace Calrara.Fx.Caching
{
    /// <summary>
    /// A cache entry being created; factories may set its expiration.
    /// </summary>
    public interface ICalraraCacheEntry
    {
        /// <summary>
        /// Absolute expiration relative to now.
        /// </summary>
        TimeSpan? AbsoluteExpirationRelativeToNow { get; set; }
    }
}
