using System;
using System.Threading.Tasks;
using Calrara.Fx.Models.Post;

namespace Calrara.Fx.NetCore.Post
{
    /// <summary>
    /// Sends e-mails about posts of one type.
    /// </summary>
    public interface IPostEmailHandler<TPostType, TPostContext>
    {
        /// <summary>
        /// Called by the store once a post is created; services are those of the request.
        /// </summary>
        ValueTask PostCreatedAsync(IPersistedPost<TPostType> post, IServiceProvider services);
    }
}
