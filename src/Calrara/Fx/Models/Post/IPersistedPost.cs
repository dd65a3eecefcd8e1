using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Calrara.Fx.Models.Post
{
    /// <summary>
    /// A stored post; request bodies of this type bind to <see cref="PersistedPost{TPostType}" />.
    /// </summary>
    [JsonConverter(typeof(PersistedPostConverter))]
    public interface IPersistedPost<TPostType>
    {
        /// <summary>
        /// Reference of the post.
        /// </summary>
        PostReference Reference { get; }

        /// <summary>
        /// The post's data.
        /// </summary>
        TPostType Post { get; }

        /// <summary>
        /// Identity that created the post.
        /// </summary>
        string CreatedBy { get; }

        /// <summary>
        /// Creation time (UTC).
        /// </summary>
        DateTime CreatedAt { get; }

        /// <summary>
        /// Identities that like the post.
        /// </summary>
        IList<string> Likes { get; }

        /// <summary>
        /// Reactions on the post, at most one per identity.
        /// </summary>
        IList<PostReaction> Reactions { get; }
    }
}
