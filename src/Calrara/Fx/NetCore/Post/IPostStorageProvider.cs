namespace Calrara.Fx.NetCore.Post
{
    /// <summary>
    /// Stores posts of one type.
    /// </summary>
    public interface IPostStorageProvider<TPostType, TPostContext>
    {
    }
}
