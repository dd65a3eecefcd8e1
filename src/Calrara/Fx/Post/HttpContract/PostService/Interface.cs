namespace Calrara.Fx.Post.HttpContract.PostService
{
    /// <summary>
    /// HTTP contract of the post service.
    /// </summary>
    public interface Interface<TPostType, TPostContext>
    {
    }
}
