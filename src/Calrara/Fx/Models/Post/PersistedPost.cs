/*
 * The concrete post that IPersistedPost request bodies and stored JSON are read into, holding the
 * post with its creator, time, likes and reactions.
 */
using System;
using System.Collections.Generic;

namespace Calrara.Fx.Models.Post
{
    /// <summary>
    /// A stored post.
    /// </summary>
    public class PersistedPost<TPostType> : IPersistedPost<TPostType>
    {
        public PostReference Reference { get; set; }

        public TPostType Post { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Starts as an empty list, so a post made in code or read from JSON without likes is not
        /// null.
        /// </summary>
        public IList<string> Likes { get; set; } = new List<string>();

        public IList<PostReaction> Reactions { get; set; } = new List<PostReaction>();
    }
}
