namespace Calrara.Fx.Models.Post
{
    /// <summary>
    /// A stored post.
    /// </summary>
    public interface IPersistedPost<TPostType>
    {
    }
}
