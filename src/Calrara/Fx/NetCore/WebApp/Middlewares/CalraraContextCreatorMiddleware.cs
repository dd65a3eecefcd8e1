/*
 * Middleware that reads the business profile id, client id and client secret through the scoped
 * context resolver. It writes them into the request's scoped context before calling the next
 * middleware, so everything later in the pipeline sees them.
 */
using Calrara.Fx.Contexts.Scoped;
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.Middlewares
{
    /// <summary>
    /// Fills the request's scoped context (business profile, app credentials) from the request's
    /// parameters, read through the scoped context providers.
    /// </summary>
    internal class CalraraContextCreatorMiddleware : IMiddleware
    {
        private CalraraScopedContext ScopedContext { get; }
        private IScopedContextResolver ScopedContextResolver { get; }

        public CalraraContextCreatorMiddleware(CalraraScopedContext scopedContext, IScopedContextResolver scopedContextResolver)
        {
            ScopedContext = scopedContext;
            ScopedContextResolver = scopedContextResolver;
        }

        public async Task InvokeAsync(HttpContext context, RequestDelegate next)
        {
            var values = ScopedContextResolver.GetParamValues(CalraraScopedContext.BusinessProfileIdParam, CalraraScopedContext.ClientIdParam, CalraraScopedContext.ClientSecretParam);

            // The business profile id is set only when the value parses as a Guid; a value like
            // "abc", or a missing one, leaves the context's current id as it is.
            if (Guid.TryParse(values.GetContextParamStringValue(CalraraScopedContext.BusinessProfileIdParam), out var businessProfileId))
                ScopedContext.BusinessProfileId = businessProfileId;
            ScopedContext.ClientId = values.GetContextParamStringValue(CalraraScopedContext.ClientIdParam);
            ScopedContext.ClientSecret = values.GetContextParamStringValue(CalraraScopedContext.ClientSecretParam);

            await next(context);
        }
    }
}
