namespace Calrara.Fx.Caching
{
    /// <summary>
    /// Tracks which cache keys the current session has touched.
    /// </summary>
    public interface ISessionCacheStateManager
    {
        /// <summary>
        /// True when the session has recorded the key.
        /// </summary>
        bool ContainsKey(string cacheKey);

        /// <summary>
        /// Records the key for the session.
        /// </summary>
        void EnsureKey(string cacheKey);

        /// <summary>
        /// Drops expired entries and persists what is left.
        /// </summary>
        void TrimDownExpiredItems();
    }
}
