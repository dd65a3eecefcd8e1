namespace Calrara.Fx.Caching
{
    /// <summary>
    /// A cache together with a key builder for one owner.
    /// </summary>
    public interface ICalraraCacheWithKeyHelper<TCache>
    {
        /// <summary>
        /// The wrapped cache.
        /// </summary>
        TCache Instance { get; }

        /// <summary>
        /// Builds a cache key from the owner's prefix and the given parts.
        /// </summary>
        string CreateKey(params string[] keyParts);
    }
}
