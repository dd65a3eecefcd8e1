namespace Calrara.Fx.Models.Social
{
    /// <summary>
    /// Kinds of reaction on a post.
    /// </summary>
    public enum ReactionType
    {
        /// <summary>
        /// Like.
        /// </summary>
        Like,

        /// <summary>
        /// Love.
        /// </summary>
        Love,

        /// <summary>
        /// Laugh.
        /// </summary>
        Laugh,

        /// <summary>
        /// Wow.
        /// </summary>
        Wow,

        /// <summary>
        /// Sad.
        /// </summary>
        Sad,

        /// <summary>
        /// Angry.
        /// </summary>
        Angry
    }
}
