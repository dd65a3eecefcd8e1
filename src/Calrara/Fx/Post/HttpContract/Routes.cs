namespace Calrara.Fx.Post.HttpContract
{
    /// <summary>
    /// Routes of the post HTTP contract.
    /// </summary>
    public static class Routes
    {
        /// <summary>
        /// Base route of the post controller for a post type, e.g. "api/post/mypost".
        /// </summary>
        public static string CreateBaseRouteForType<TPostType>()
        {
            return "api/post/" + typeof(TPostType).Name.ToLowerInvariant();
        }
    }
}
