/*
 * Lets an MVC action run only when the scoped context holds a business profile id that the
 * profiles service can find, or, if the filter is built to allow it, an empty id. Ids that pass
 * the lookup are remembered in the memory cache, so later requests for the same id skip the
 * service call. A request that fails the check gets a JSON error response instead of running the
 * action.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Calrara.Fx.BusinessProfiles;
using Calrara.Fx.Contexts.Scoped;
using Calrara.Fx.Models.BusinessProfiles;
using Calrara.Fx.Utilities;
using System;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.Filters
{
    /// <summary>
    /// BusinessProfiles filter
    /// </summary>
    public class BusinessProfileFilter : ActionFilterAttribute
    {
        /// <summary>
        /// Accept empty profile (Guid.Empty) only, doesn't check if profile actually exists in storage
        /// </summary>
        private bool AcceptEmpty { get; }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="acceptEmpty">
        /// Accept empty profile (Guid.Empty) only, doesn't check if profile actually exists in storage
        /// </param>
        public BusinessProfileFilter(bool acceptEmpty = false) : base()
        {
            AcceptEmpty = acceptEmpty;
        }


        /// <inheritdoc/>
        public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            bool valid = false;
            // Services are resolved for each request from RequestServices, so the filter instance
            // holds no services of its own.
            var calraraContext = context.HttpContext.RequestServices.GetRequiredService<ICalraraScopedContext>();
            var profiles = context.HttpContext.RequestServices.GetRequiredService<IBusinessProfilesService>();
            var memoryCache = context.HttpContext.RequestServices.GetRequiredService<IMemoryCache>();
            if (calraraContext != null && calraraContext.BusinessProfileId != Guid.Empty)
            {
                string cacheKey = GetCacheKey(calraraContext.BusinessProfileId);

                // Only whether the key exists matters; the cached bool value is thrown away.
                if (!memoryCache.TryGetValue(cacheKey, out bool _))
                {
                    try
                    {
                        // Any exception from the lookup leaves valid false, so the request is
                        // rejected. Nothing is cached in that case, so the next request tries the
                        // lookup again.
                        var bp = await profiles.GetByIdAsync(calraraContext.BusinessProfileId);
                        valid = bp != null;
                        if (valid)
                        {
                            // Only profiles that are found are cached; a missing profile is looked
                            // up again on every request.
                            memoryCache.Set(cacheKey, true);
                        }
                    }
#pragma warning disable S108 // Nested blocks of code should not be left empty
                    catch (Exception) { }
#pragma warning restore S108 // Nested blocks of code should not be left empty
                }
                else
                {
                    valid = true;
                }
            }
            else if (calraraContext != null && calraraContext.BusinessProfileId == Guid.Empty)
            {
                // An empty id passes only when the filter was built with acceptEmpty true. A null
                // context leaves valid false.
                valid = AcceptEmpty;
            }

            if (valid)
            {
                await next();
            }
            else
            {
                // Setting Result without calling next stops the pipeline, so the action does not
                // run.
                context.Result = new JsonResult(ApiUtils.CreateErrorResponse("The request doesn't contains a valid business profile id", Models.Shared.ApiResponseCodes.BadRequest_MissingData_ValidationFailed));
            }
        }

        private string GetCacheKey(Guid profileId)
        {
            // The type name in the key keeps it apart from other cache entries; for example
            // "Calrara.Fx.NetCore.WebApp.Filters.BusinessProfileFilter-Valid-<guid>".
            string cacheKey = $"{GetType().FullName}-Valid-{profileId}";

            return cacheKey;
        }
    }
}
