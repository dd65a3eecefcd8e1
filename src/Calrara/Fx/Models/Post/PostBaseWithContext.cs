namespace Calrara.Fx.Models.Post
{
    /// <summary>
    /// Base of post types, carrying the post's context.
    /// </summary>
    public class PostBaseWithContext<TPostContext>
    {
        /// <summary>
        /// Context of the post.
        /// </summary>
        public TPostContext Context { get; set; }
    }
}
