using Microsoft.Extensions.Caching.Memory;
using System;
using System.Threading.Tasks;

namespace Calrara.Fx.Caching
{
    /// <summary>
    /// The process memory cache; a missing item is created by the factory and kept with the
    /// expiration the factory set on its entry.
    /// </summary>
    internal class CalraraMemoryCache : ICalraraMemoryCache
    {
        private IMemoryCache MemoryCache { get; }

        public CalraraMemoryCache(IMemoryCache memoryCache)
        {
            MemoryCache = memoryCache;
        }

        public async ValueTask<T> GetOrSetAsync<T>(string key, Func<ICalraraCacheEntry, Task<T>> factory)
        {
            if (MemoryCache.TryGetValue(key, out T value))
                return value;

            var entry = new CalraraCacheEntry();
            value = await factory(entry);
            MemoryCache.Set(key, value, new MemoryCacheEntryOptions { AbsoluteExpirationRelativeToNow = entry.AbsoluteExpirationRelativeToNow });
            return value;
        }

        public void Remove(string key)
        {
            MemoryCache.Remove(key);
        }
    }
}
