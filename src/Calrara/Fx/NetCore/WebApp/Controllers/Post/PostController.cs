using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Calrara.Fx.Models.Post;
using Calrara.Fx.Models.Shared;
using Calrara.Fx.Models.Social;
using Calrara.Fx.NetCore.Post;
using Calrara.Fx.Post.HttpContract.PostService;
using Calrara.Fx.Utilities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.Controllers.Post
{
    /// <summary>
    /// Post controller that implements an endpoint for each methods in the nuget Calrara.Fx.Post.HTTPContract.PostService.
    /// </summary>
    [Route("api/post")]
    public class PostController<TPostType, TPostContext>: ControllerBase, Interface<TPostType, TPostContext> where TPostType : PostBaseWithContext<TPostContext>, new() where TPostContext : PostBaseContext, new()
    {
        /// <summary>
        /// Gets the local post storage service.
        /// </summary>
        private IPostService<TPostContext> PostStorageService { get; }

        /// <summary>
        /// Gets the logger
        /// </summary>
        private ILogger<PostController<TPostType, TPostContext>> Logger { get; }

        /// <summary>
        /// Creates an instance of <see cref="PostController{TPostType, TPostContext}" />.
        /// </summary>
        /// <param name="postService">Post storage service.</param>
        /// <param name="logger"><see cref="ILogger" />.</param>
        public PostController(IPostService<TPostContext> postService, ILogger<PostController<TPostType, TPostContext>> logger)
        {
            // Both dependencies come from dependency injection; the constructor stores them as
            // given and does not check them for null.
            PostStorageService = postService;
            Logger = logger;
        }

        /// <summary>
        /// Gets a post matching the postId, calraraServiceId and postTypeId.
        /// </summary>
        /// <param name="postId">Post id.</param>
        /// <param name="calraraServiceId">Calrara service id.</param>
        /// <param name="postTypeId">Post type id.</param>
        /// <returns></returns>
        [HttpGet]
        [Authorize]
        public async Task<ApiResponse<IPersistedPost<TPostType>>> GetAsync(Guid postId, Guid calraraServiceId, Guid postTypeId)
        {
            // Every failure is logged and turned into an error ApiResponse instead of an
            // exception, so callers always get an ApiResponse body and must check it for success
            // rather than rely on the HTTP status.
            try
            {
                // A post is identified by all three ids together; the same postId under another
                // service or post type is a different reference.
                var postReference = new PostReference(postId, calraraServiceId, postTypeId);
                IPersistedPost<TPostType> post = await PostStorageService.GetAsync<TPostType>(postReference);

                return ApiUtils.CreateSuccessResponse(post);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, exception.Message);
                return ApiUtils.CreateErrorResponse<IPersistedPost<TPostType>>(exception);
            }
        }

        /// <summary>
        /// Gets a list of posts where topic reference matches the topicId.
        /// </summary>
        /// <param name="topicId">Topic to get posts by.</param>
        /// <returns>List of posts that match the topic id.</returns>
        [HttpGet]
        [Route("context")]
        [Authorize]
        public async Task<ApiResponse<IList<IPersistedPost<TPostType>>>> GetAsync(Guid topicId)
        {
            try
            {
                // The topic id alone selects the posts, so the list may hold posts of several
                // services; an unknown topic is left to the storage service, which may return an
                // empty list or throw.
                IList<IPersistedPost<TPostType>> posts = await PostStorageService.GetAsync<TPostType>(topicId);

                return ApiUtils.CreateSuccessResponse(posts);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, exception.Message);
                return ApiUtils.CreateErrorResponse<IList<IPersistedPost<TPostType>>>(exception);
            }
        }

        /// <summary>
        /// Updates the post.
        /// </summary>
        /// <param name="postToUpdate">Post to update.</param>
        /// <returns>The updated post.</returns>
        [HttpPut]
        [Authorize]
        public async Task<ApiResponse<IPersistedPost<TPostType>>> UpdateAsync([FromBody] IPersistedPost<TPostType> postToUpdate)
        {
            try
            {
                // The body is the full persisted post as the client last saw it, and the storage
                // service decides what changes; the returned post, not the sent one, is the one to
                // keep.
                IPersistedPost<TPostType> post = await PostStorageService.UpdateAsync(postToUpdate);

                return ApiUtils.CreateSuccessResponse(post);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, exception.Message);
                return ApiUtils.CreateErrorResponse<IPersistedPost<TPostType>>(exception);
            }
        }

        /// <summary>
        /// Toggles the current users like on the post.
        /// </summary>
        /// <param name="postToToggle">Post to toggle like on.</param>
        /// <returns>The post with updated like information.</returns>
        [HttpPut]
        [Route("like")]
        [Authorize]
        public async Task<ApiResponse<IPersistedPost<TPostType>>> ToggleLikeAsync([FromBody] IPersistedPost<TPostType> postToToggle)
        {
            try
            {
                // This is a toggle, not a set: sending the same request twice likes and then
                // unlikes, so a retried request can undo itself.
                IPersistedPost<TPostType> post = await PostStorageService.ToggleLikeAsync(postToToggle);

                return ApiUtils.CreateSuccessResponse(post);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, exception.Message);
                return ApiUtils.CreateErrorResponse<IPersistedPost<TPostType>>(exception);
            }
        }

        /// <summary>
        /// Adds review reaction on a post.
        /// </summary>
        /// <param name="postToReact">The post to react on.</param>
        /// <param name="isReacts">The new react bool.</param>
        /// <param name="reactionType">The type reaction, default value is ReactionType.Like.</param>
        /// <returns>The post with updated reaction information.</returns>
        [HttpPost]
        [Route("reacts")]
        [Authorize]
        public async Task<ApiResponse<IPersistedPost<TPostType>>> AddOrUpdateReactionAsync([FromBody] IPersistedPost<TPostType> postToReact, bool isReacts, ReactionType reactionType = ReactionType.Like)
        {
            try
            {
                // Unlike the like toggle, isReacts states the wanted end state, so repeating the
                // call with the same values gives the same result; a missing reactionType query
                // value binds to Like.
                IPersistedPost<TPostType> post = await PostStorageService.AddOrUpdateReactionAsync(postToReact, isReacts, reactionType);

                return ApiUtils.CreateSuccessResponse(post);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, exception.Message);
                return ApiUtils.CreateErrorResponse<IPersistedPost<TPostType>>(exception);
            }
        }

        /// <summary>
        /// Delete a post that matches with postId, calraraServiceId and postTypeId.
        /// </summary>
        /// <param name="postId">Post id.</param>
        /// <param name="calraraServiceId">Calrara service id.</param>
        /// <param name="postTypeId">Post type id.</param>
        /// <returns>Deleted post.</returns>
        [HttpDelete]
        [Authorize]
        public async Task<ApiResponse<IPersistedPost<TPostType>>> DeleteAsync(Guid postId, Guid calraraServiceId, Guid postTypeId)
        {
            try
            {
                // Deletion uses the same three-part key as GetAsync, and the deleted post is
                // returned so the caller can still show or undo it.
                PostReference postReference = new PostReference(postId, calraraServiceId, postTypeId);

                IPersistedPost<TPostType> post = await PostStorageService.DeleteAsync<TPostType>(postReference);

                return ApiUtils.CreateSuccessResponse(post);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, exception.Message);
                return ApiUtils.CreateErrorResponse<IPersistedPost<TPostType>>(exception);
            }
        }

        /// <summary>
        /// Create a new post.
        /// </summary>
        /// <param name="post">Post data.</param>
        /// <returns>Newly created post.</returns>
        [HttpPost]
        [Authorize]
        public async Task<ApiResponse<IPersistedPost<TPostType>>> CreateAsync([FromBody] TPostType post)
        {
            try
            {
                // The body binds to the concrete TPostType, not to IPersistedPost, because a new
                // post has no persisted data yet; the store supplies it.
                var newPost = await PostStorageService.CreateAsync(post);

                return ApiUtils.CreateSuccessResponse(newPost);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, exception.Message);
                return ApiUtils.CreateErrorResponse<IPersistedPost<TPostType>>(exception);
            }
        }
    }
}
