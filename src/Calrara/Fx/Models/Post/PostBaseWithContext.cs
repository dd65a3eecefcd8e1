using System;

namespace Calrara.Fx.Models.Post
{
    /// <summary>
    /// Base of post types, carrying the post's context; each derived type states its type id.
    /// </summary>
    public class PostBaseWithContext<TPostContext>
    {
        /// <summary>
        /// Id of the post type.
        /// </summary>
        public Guid PostTypeId { get; set; }

        /// <summary>
        /// Context of the post.
        /// </summary>
        public TPostContext Context { get; set; }
    }
}
