using Calrara.Fx.Models.Post;

namespace Calrara.Fx.Example.Posts
{
    /// <summary>
    /// Context of comments: owned by this service; the topic is set per comment.
    /// </summary>
    public class CommentContext : PostBaseContext
    {
        public CommentContext()
        {
            CalraraServiceId = Program.ServiceId;
        }
    }
}
