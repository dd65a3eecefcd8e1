namespace Calrara.Fx.Caching
{
    /// <summary>
    /// Holder registered in DI that gives access to a synchronized memory cache instance.
    /// </summary>
    public class CalraraTargetedSynchronizedMemoryCache
    {
        /// <summary>
        /// Creates the holder for the given synchronized cache.
        /// </summary>
        public CalraraTargetedSynchronizedMemoryCache(ICalraraSynchronizedMemoryCache instance)
        {
            this.Instance = instance;
        }

        /// <summary>
        /// The synchronized cache.
        /// </summary>
        public ICalraraSynchronizedMemoryCache Instance { get; }
    }
}
