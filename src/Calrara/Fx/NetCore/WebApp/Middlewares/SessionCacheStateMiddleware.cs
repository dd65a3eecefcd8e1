using Calrara.Fx.Caching;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.Middlewares
{
    /// <summary>
    /// Reads the session cache state cookies back, drops the expired items and writes the rest
    /// again, before the request goes on.
    /// </summary>
    internal class SessionCacheStateMiddleware : IMiddleware
    {
        private ISessionCacheStateManager SessionCacheStateManager { get; }

        public SessionCacheStateMiddleware(ISessionCacheStateManager sessionCacheStateManager)
        {
            SessionCacheStateManager = sessionCacheStateManager;
        }

        public async Task InvokeAsync(HttpContext context, RequestDelegate next)
        {
            SessionCacheStateManager.TrimDownExpiredItems();
            await next(context);
        }
    }
}
