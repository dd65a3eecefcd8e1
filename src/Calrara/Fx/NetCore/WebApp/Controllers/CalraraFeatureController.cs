/*
 * Exposes two authorized POST endpoints under api/omniafeatures that take a list of target
 * resolver type names. Each name is deduplicated and turned into a resolver by the factory.
 * Depending on the endpoint, the resolver is either asked for its required parameters or run
 * against parameter values pulled from the scoped context to produce a feature target. Results are
 * keyed by type name and wrapped in an ApiResponse. A type the factory cannot create aborts the
 * whole request with an error response instead of a partial result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Calrara.Fx.Contexts.Scoped;
using Calrara.Fx.Models.Deployments;
using Calrara.Fx.Models.Features;
using Calrara.Fx.Models.Shared;
using Calrara.Fx.NetCore.Features.TargetResolvers;
using Calrara.Fx.Utilities;

namespace Calrara.Fx.NetCore.WebApp.Controllers
{
    [Route("api/omniafeatures")]
    public class CalraraFeatureController : Controller
    {
        public IFeatureTargetResolverFactory FeatureTargetResolverFactory { get; }
        public IScopedContextResolver ScopedContextResolver { get; }
        public ICalraraServiceDefinition CalraraServiceDefinition { get; }
        public ILogger<CalraraFeatureController> Logger { get; }

        public CalraraFeatureController(
            IFeatureTargetResolverFactory featureTargetResolverFactory,
            IScopedContextResolver scopedContextResolver,
            ICalraraServiceDefinition calraraServiceDefinition,
           ILogger<CalraraFeatureController> logger)
        {
            this.FeatureTargetResolverFactory = featureTargetResolverFactory;
            this.ScopedContextResolver = scopedContextResolver;
            this.CalraraServiceDefinition = calraraServiceDefinition;
            this.Logger = logger;
        }

        [HttpPost]
        [Route("targets")]
        [Authorize]
        public async ValueTask<ApiResponse<Dictionary<string, string>>> GetFeatureTargets(List<string> targetResolverTypes)
        {
            try
            {
                var result = new Dictionary<string, string>();
                // Distinct keeps Dictionary.Add from throwing on a repeated key, so the list a, a,
                // b becomes a, b. A null list makes Distinct throw, and the outer catch reports
                // that as an error response.
                targetResolverTypes = targetResolverTypes.Distinct().ToList();
                foreach (var resolverType in targetResolverTypes)
                {
                    var resolverTypeInstance = this.FeatureTargetResolverFactory.CreateTargetResolver(resolverType);
                    if (resolverTypeInstance != null)
                    {
                        string target = null;
                        // Only parameter names go to the scoped context resolver, which supplies
                        // the values that GetFeatureTargetAsync then receives.
                        var paramNames = resolverTypeInstance.GetRequiredParams().Select(p => p.Name).ToArray();
                        var requiredParams = this.ScopedContextResolver.GetParamValues(paramNames);
                        // A resolver that throws still gets an entry: target stays null, so the
                        // caller sees that type mapped to null rather than an error.
                        try
                        {
                            target = await resolverTypeInstance.GetFeatureTargetAsync(requiredParams);
                        }
                        catch { }
                        result.Add(resolverType, target);
                        target = null;
                    }
                    else
                    {
                        // This is thrown inside the outer try, so it is logged and returned as an
                        // error response, and any entries already collected are discarded.
                        throw new Exception($"Cannot create instance of target resolver type '{resolverType}' in serviceId '{this.CalraraServiceDefinition.Id}'");
                    }
                }
                return ApiUtils.CreateSuccessResponse(result);
            }
            catch (Exception e)
            {
                this.Logger.LogError(e, e.Message);
                return ApiUtils.CreateErrorResponse<Dictionary<string, string>>(e);
            }
        }

        /// <summary>
        /// Uses the same deduplication and factory lookup as the targets endpoint, but only reports
        /// each resolver's required parameter list, without fetching values or running the
        /// resolver.
        /// </summary>
        [HttpPost]
        [Route("targets/params")]
        [Authorize]
        public ApiResponse<Dictionary<string, List<FeatureParam>>> GetFeatureTargetParams(List<string> targetResolverTypes)
        {
            try
            {
                var result = new Dictionary<string, List<FeatureParam>>();
                targetResolverTypes = targetResolverTypes.Distinct().ToList();
                foreach (var resolverType in targetResolverTypes)
                {
                    var resolverTypeInstance = this.FeatureTargetResolverFactory.CreateTargetResolver(resolverType);
                    if (resolverTypeInstance != null)
                    {
                        result.Add(resolverType, resolverTypeInstance.GetRequiredParams());
                    }
                    else
                    {
                        throw new Exception($"Cannot create instance of target resolver type '{resolverType}' in serviceId '{this.CalraraServiceDefinition.Id}'");
                    }
                }
                return ApiUtils.CreateSuccessResponse(result);
            }
            catch (Exception e)
            {
                this.Logger.LogError(e, e.Message);
                return ApiUtils.CreateErrorResponse<Dictionary<string, List<FeatureParam>>>(e);
            }
        }
    }
}
