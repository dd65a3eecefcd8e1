using Calrara.Fx.NetCore.WebApp.Controllers.Post;
using Microsoft.AspNetCore.Mvc;
using System.Reflection;

namespace Calrara.Fx.Post.HttpContract
{
    /// <summary>
    /// Routes of the post HTTP contract.
    /// </summary>
    public static class Routes
    {
        /// <summary>
        /// Base route of the post controller for a post type: the controller's route, then the
        /// type's name in lower case.
        /// </summary>
        public static string CreateBaseRouteForType<TPostType>()
        {
            return typeof(PostController<,>).GetCustomAttribute<RouteAttribute>().Template + "/" + typeof(TPostType).Name.ToLowerInvariant();
        }
    }
}
