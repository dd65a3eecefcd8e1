using System;
using System.Threading.Tasks;

namespace Calrara.Fx.Caching
{
    /// <summary>
    /// Memory cache whose entries are synchronized between instances.
    /// </summary>
    public interface ICalraraSynchronizedMemoryCache
    {
        /// <summary>
        /// Returns the cached value for the key, or creates, stores and returns it with the factory.
        /// </summary>
        ValueTask<CacheDependencyResult<T>> GetOrSetDependencyCacheAsync<T>(string key, Func<ICalraraCacheEntry, Task<T>> factory);
    }
}
