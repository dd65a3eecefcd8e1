using System;

namespace Calrara.Fx.Caching
{
    /// <summary>
    /// The options a cache factory may set on the entry it creates.
    /// </summary>
    internal class CalraraCacheEntry : ICalraraCacheEntry
    {
        public TimeSpan? AbsoluteExpirationRelativeToNow { get; set; }
    }
}
