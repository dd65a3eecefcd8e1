namespace Calrara.Fx.Caching
{
    /// <summary>
    /// Result of a dependency cache lookup, wrapping the cached value.
    /// </summary>
    public class CacheDependencyResult<T>
    {
        /// <summary>
        /// Creates an empty result.
        /// </summary>
        public CacheDependencyResult()
        {
        }

        /// <summary>
        /// Creates a result holding the given value.
        /// </summary>
        public CacheDependencyResult(T value)
        {
            this.Value = value;
        }

        /// <summary>
        /// The cached value.
        /// </summary>
        public T Value { get; private set; }
    }
}
