using Calrara.Fx.Models.Post;

namespace Calrara.Fx.Example.Posts
{
    /// <summary>
    /// The example's post type: a comment, served under api/post/comment.
    /// </summary>
    public class Comment : PostBaseWithContext<CommentContext>
    {
        public Comment()
        {
            PostTypeId = new Guid("4c1f7e2a-8b3d-4a6e-9f05-2d7c3b8e1a90");
            Context = new CommentContext();
        }

        public string Text { get; set; }
    }
}
