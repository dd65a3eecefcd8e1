using Calrara.Fx.Models.Social;

namespace Calrara.Fx.Models.Post
{
    /// <summary>
    /// One identity's reaction on a post.
    /// </summary>
    public class PostReaction
    {
        public string Identity { get; set; }

        public ReactionType ReactionType { get; set; }
    }
}
