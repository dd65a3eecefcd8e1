using Calrara.Fx.Models.Post;

namespace Calrara.Fx.NetCore.Repositories.Post
{
    /// <summary>
    /// Base of post storage providers that keep posts in a database.
    /// </summary>
    public abstract class DatabasePostStorageProvider<TPostType, TPostContext>
        where TPostType : PostBaseWithContext<TPostContext>, new()
        where TPostContext : PostBaseContext, new()
    {
    }
}
