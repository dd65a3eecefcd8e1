/*
 * Reacts to a newly created Comment by writing a log entry instead of sending mail.
 */
using Calrara.Fx.Models.Post;
using Calrara.Fx.NetCore.Post;

namespace Calrara.Fx.Example.Posts
{
    /// <summary>
    /// Logs the e-mail that a new comment would send.
    /// </summary>
    public class CommentEmailHandler : IPostEmailHandler<Comment, CommentContext>
    {
        public ValueTask PostCreatedAsync(IPersistedPost<Comment> post, IServiceProvider services)
        {
            // The logger is resolved from the passed provider on each call, and the post id,
            // identity and topic id go in as structured values.
            services.GetRequiredService<ILogger<CommentEmailHandler>>().LogInformation("New comment {PostId} by {Identity} on topic {TopicId}", post.Reference.PostId, post.CreatedBy, post.Post.Context.TopicId);
            return ValueTask.CompletedTask;
        }
    }
}
