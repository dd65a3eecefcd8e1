using System;
using System.Collections.Generic;

namespace Calrara.Fx.Models.Caching
{
    /// <summary>
    /// A group of cache key hashes touched by a session, with the time of the last change.
    /// </summary>
    public class SessionCacheStateItem
    {
        /// <summary>
        /// Creates an empty item.
        /// </summary>
        public SessionCacheStateItem()
        {
            this.CacheKeyHashes = new List<string>();
            this.ModifiedAt = DateTime.UtcNow;
        }

        /// <summary>
        /// Hashes of the cache keys in this item.
        /// </summary>
        public List<string> CacheKeyHashes { get; set; }

        /// <summary>
        /// When the item last changed (UTC).
        /// </summary>
        public DateTime ModifiedAt { get; set; }

        /// <summary>
        /// Adds the hash if it is missing and marks the item as modified now.
        /// </summary>
        public void SetCacheItem(string keyHash)
        {
            if (this.CacheKeyHashes == null)
            {
                this.CacheKeyHashes = new List<string>();
            }

            if (!this.CacheKeyHashes.Contains(keyHash))
            {
                this.CacheKeyHashes.Add(keyHash);
            }

            this.ModifiedAt = DateTime.UtcNow;
        }
    }
}
