using System;
using System.Threading.Tasks;

namespace Calrara.Fx.Caching
{
    /// <summary>
    /// Local in-memory cache.
    /// </summary>
    public interface ICalraraMemoryCache
    {
        /// <summary>
        /// Returns the cached value for the key, or creates, stores and returns it with the factory.
        /// </summary>
        ValueTask<T> GetOrSetAsync<T>(string key, Func<ICalraraCacheEntry, Task<T>> factory);

        /// <summary>
        /// Removes the entry with the key.
        /// </summary>
        void Remove(string key);
    }
}
