using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calrara.Fx.Models.Post;
using Calrara.Fx.Models.Social;

namespace Calrara.Fx.NetCore.Post
{
    /// <summary>
    /// Reads and writes posts of one context type.
    /// </summary>
    public interface IPostService<TPostContext>
    {
        /// <summary>
        /// Gets a post.
        /// </summary>
        ValueTask<IPersistedPost<TPostType>> GetAsync<TPostType>(PostReference postReference);

        /// <summary>
        /// Gets the posts of a topic.
        /// </summary>
        ValueTask<IList<IPersistedPost<TPostType>>> GetAsync<TPostType>(Guid topicId);

        /// <summary>
        /// Updates a post.
        /// </summary>
        ValueTask<IPersistedPost<TPostType>> UpdateAsync<TPostType>(IPersistedPost<TPostType> postToUpdate);

        /// <summary>
        /// Toggles the current user's like on a post.
        /// </summary>
        ValueTask<IPersistedPost<TPostType>> ToggleLikeAsync<TPostType>(IPersistedPost<TPostType> postToToggle);

        /// <summary>
        /// Sets or removes the current user's reaction on a post.
        /// </summary>
        ValueTask<IPersistedPost<TPostType>> AddOrUpdateReactionAsync<TPostType>(IPersistedPost<TPostType> postToReact, bool isReacts, ReactionType reactionType);

        /// <summary>
        /// Deletes a post and returns it.
        /// </summary>
        ValueTask<IPersistedPost<TPostType>> DeleteAsync<TPostType>(PostReference postReference);

        /// <summary>
        /// Creates a post.
        /// </summary>
        ValueTask<IPersistedPost<TPostType>> CreateAsync<TPostType>(TPostType post);
    }
}
