using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrara.Fx.Models.Caching
{
    /// <summary>
    /// The cache keys a session has touched, as stored in the session cache state cookies.
    /// </summary>
    public class SessionCacheState
    {
        /// <summary>
        /// Prefix of the cookie names; chunks are named prefix1, prefix2, ...
        /// </summary>
        public static string SessionCacheStateCookieName { get; } = "calrarasessioncachestate";

        /// <summary>
        /// Creates an empty state.
        /// </summary>
        public SessionCacheState()
        {
            this.Items = new List<SessionCacheStateItem>();
        }

        /// <summary>
        /// The items of the state.
        /// </summary>
        public List<SessionCacheStateItem> Items { get; set; }

        /// <summary>
        /// Builds a state from the distinct items of a hash-to-item dictionary.
        /// </summary>
        public static SessionCacheState BuildCacheState(Dictionary<string, SessionCacheStateItem> cacheKeysDictionary)
        {
            var state = new SessionCacheState();
            if (cacheKeysDictionary != null)
            {
                state.Items = cacheKeysDictionary.Values
                    .Where(item => item != null)
                    .Distinct()
                    .ToList();
            }

            return state;
        }

        /// <summary>
        /// Drops the items last modified more than <paramref name="expirationSeconds"/> seconds ago.
        /// </summary>
        public void TrimDownExpiredItems(int expirationSeconds)
        {
            if (this.Items == null)
            {
                this.Items = new List<SessionCacheStateItem>();
                return;
            }

            var expiredBefore = DateTime.UtcNow.AddSeconds(-expirationSeconds);
            this.Items.RemoveAll(item => item == null || item.ModifiedAt.ToUniversalTime() < expiredBefore);
        }

        /// <summary>
        /// Maps each hash of each item to that item. A hash found in several items maps to the most
        /// recently modified one.
        /// </summary>
        public Dictionary<string, SessionCacheStateItem> GetFlatCacheHashes()
        {
            var result = new Dictionary<string, SessionCacheStateItem>();
            if (this.Items == null)
            {
                return result;
            }

            foreach (var item in this.Items.Where(item => item != null && item.CacheKeyHashes != null))
            {
                foreach (var keyHash in item.CacheKeyHashes)
                {
                    if (keyHash == null)
                    {
                        continue;
                    }

                    if (!result.TryGetValue(keyHash, out var existing) || existing.ModifiedAt < item.ModifiedAt)
                    {
                        result[keyHash] = item;
                    }
                }
            }

            return result;
        }
    }
}
