using System;
using System.Linq;

namespace Calrara.Fx.Caching
{
    /// <summary>
    /// Wraps a cache together with a key builder scoped to the owning object's type.
    /// </summary>
    public static class CalraraCacheKeyHelperExtensions
    {
        /// <summary>
        /// Returns a helper whose keys start with the full type name of <paramref name="keyOwner"/>,
        /// so owners sharing one cache do not collide.
        /// </summary>
        public static ICalraraCacheWithKeyHelper<TCache> AddKeyHelper<TCache>(this TCache cache, object keyOwner) where TCache : class
        {
            if (cache == null)
            {
                throw new ArgumentNullException(nameof(cache));
            }
            if (keyOwner == null)
            {
                throw new ArgumentNullException(nameof(keyOwner));
            }
            return new CalraraCacheWithKeyHelper<TCache>(cache, keyOwner.GetType().FullName);
        }

        /// <summary>
        /// Default key helper: joins the owner's type name and the key parts with "_".
        /// </summary>
        private class CalraraCacheWithKeyHelper<TCache> : ICalraraCacheWithKeyHelper<TCache> where TCache : class
        {
            private string KeyPrefix { get; }

            public CalraraCacheWithKeyHelper(TCache instance, string keyPrefix)
            {
                this.Instance = instance;
                this.KeyPrefix = keyPrefix;
            }

            public TCache Instance { get; }

            public string CreateKey(params string[] keyParts)
            {
                var parts = new[] { this.KeyPrefix }.Concat(keyParts ?? Array.Empty<string>());
                return string.Join("_", parts);
            }
        }
    }
}
