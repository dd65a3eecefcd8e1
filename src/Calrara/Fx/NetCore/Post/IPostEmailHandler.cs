namespace Calrara.Fx.NetCore.Post
{
    /// <summary>
    /// Sends e-mails about posts of one type.
    /// </summary>
    public interface IPostEmailHandler<TPostType, TPostContext>
    {
    }
}
