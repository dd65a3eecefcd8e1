/*
 * Caches values in the process memory cache and runs their creation one at a time per key. When
 * several callers miss the same key at once, the factory runs once while the others wait and then
 * read the stored value.
 */
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Calrara.Fx.Caching
{
    /// <summary>
    /// The process memory cache with one lock per key: a missing item's factory runs once at a
    /// time, and callers waiting on it get the value it stored.
    /// </summary>
    internal class CalraraSynchronizedMemoryCache : ICalraraSynchronizedMemoryCache
    {
        private readonly ConcurrentDictionary<string, SemaphoreSlim> keyLocks = new ConcurrentDictionary<string, SemaphoreSlim>();

        private IMemoryCache MemoryCache { get; }

        public CalraraSynchronizedMemoryCache(IMemoryCache memoryCache)
        {
            MemoryCache = memoryCache;
        }

        public async ValueTask<CacheDependencyResult<T>> GetOrSetDependencyCacheAsync<T>(string key, Func<ICalraraCacheEntry, Task<T>> factory)
        {
            if (MemoryCache.TryGetValue(key, out T value))
                return new CacheDependencyResult<T>(value);

            // Misses on the same key share one semaphore from keyLocks, which allows a single
            // holder at a time.
            var keyLock = keyLocks.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
            await keyLock.WaitAsync();
            try
            {
                // The cache is checked again after waiting, because a caller that held the lock
                // may already have stored the value.
                if (MemoryCache.TryGetValue(key, out value))
                    return new CacheDependencyResult<T>(value);

                var entry = new CalraraCacheEntry();
                // If the factory throws, nothing is stored and the finally block still releases
                // the lock, so the next waiter runs the factory itself.
                value = await factory(entry);
                MemoryCache.Set(key, value, new MemoryCacheEntryOptions { AbsoluteExpirationRelativeToNow = entry.AbsoluteExpirationRelativeToNow });
                return new CacheDependencyResult<T>(value);
            }
            finally
            {
                keyLock.Release();
            }
        }
    }
}
