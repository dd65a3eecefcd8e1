/*
 * Test controller under api/caller whose actions each use one public piece of the library: the
 * context services, authorization policies, the business profile filter, hash-based response
 * caching, outgoing HTTP calls, and the route, query, header and ETag helpers. CallerHelpersTests
 * reaches these actions over HTTP through the example host and checks what each piece did to the
 * response.
 */
using Calrara.Fx.Contexts;
using Calrara.Fx.Contexts.Scoped;
using Calrara.Fx.Models.JsonTypes.TypedModels;
using Calrara.Fx.NetCore.WebApp.Extensions;
using Calrara.Fx.NetCore.WebApp.Filters;
using Calrara.Fx.NetCore.WebApp.Services;
using Calrara.Fx.ServicePropertyBag;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Calrara.Fx.NetCore.WebApp.Tests
{
    /// <summary>
    /// A caller's own controller, registered by the test host, that puts the library's public pieces
    /// on its actions.
    /// </summary>
    [Route("api/caller")]
    public class CallerController : ControllerBase
    {
        /// <summary>
        /// Used as a policy name on Role and not otherwise interpreted here.
        /// </summary>
        public const string TenantAdministrator = "67daa6ca-168e-458f-96c8-4162b77fc99f";
        /// <summary>
        /// Static, so CallerHelpersTests can read the hash that Cached stored. It is one bag for
        /// the whole test process, shared by every request.
        /// </summary>
        internal static readonly PropertyBag Bag = new PropertyBag();

        [HttpGet("context")]
        public object Context([FromServices] ICalraraRequestContext request, [FromServices] ICalraraScopedContext scoped, [FromServices] ICalraraContext calrara)
        {
            // Collects values from the three context services into one JSON object, so a single
            // request can check what each service resolved for the call.
            return new
            {
                request.Path, request.AbsoluteUrl, request.Referer, request.UserAgent, request.IsDebug, request.Brotli,
                Query = request.QueryString.KeyValue, request.Lang,
                scoped.BusinessProfileId, scoped.ClientId, calrara.Identity
            };
        }

        [HttpGet("role")]
        [Authorize(Policy = TenantAdministrator)]
        public string Role() => "role";

        [HttpGet("extension")]
        [Authorize(Policy = "CalraraExtensionOnly")]
        public string Extension() => "extension";

        [HttpGet("profile")]
        [BusinessProfileFilter]
        public string Profile() => "profile";

        [HttpGet("profile/empty")]
        [BusinessProfileFilter(acceptEmpty: true)]
        public string ProfileOrEmpty() => "profile";

        [HttpGet("cached")]
        public async Task<string> Cached(string hash)
        {
            // CacheResponse stores a HashModel in Bag. The tests show that a client hash which
            // differs from its ResultHash gives a no-cache response, and a matching hash gives
            // public caching for 365 days.
            await Response.CacheResponse<CalraraNamedModel, HashModel>(Bag, new { Content = "cached" }, hash);
            return "cached";
        }

        /// <summary>
        /// AllowAnonymous lets Outgoing call this endpoint without being signed in. It returns the
        /// Referer header it received, so the test can check what the outgoing call carried.
        /// </summary>
        [HttpGet("echo-referer")]
        [AllowAnonymous]
        public string EchoReferer() => Request.Headers.Referer.ToString();

        [HttpGet("outgoing")]
        public async Task<string> Outgoing([FromServices] IHttpClientFactory httpClientFactory)
        {
            // Calls this controller's own echo endpoint by absolute URL with a client from the
            // factory. The body that comes back is the Referer seen on that second request.
            return await httpClientFactory.CreateClient().GetStringAsync(Request.GetAbsoluteUrl("/api/caller/echo-referer"));
        }

        [HttpGet("parameter/{key}")]
        public object Parameter(string key, string name)
        {
            // Sets the response ETag to "v1". RequestEtag reports the client's If-None-Match
            // value; in the test that is "v0".
            Response.Headers.Etag("\"v1\"");
            // GetCalraraParameter looks in the route, then the query, then the headers. For the
            // URL parameter/fromRoute?key=fromQuery, Route is "fromRoute".
            return new
            {
                Route = HttpContext.GetCalraraParameter("key"),
                Named = HttpContext.GetCalraraParameter(name),
                AbsoluteUrl = Request.GetAbsoluteUrl(),
                CurrentUrl = Request.GetCurrentRequestUrl(),
                RequestEtag = Request.Headers.Etag()
            };
        }

        /// <summary>
        /// The model that CacheResponse keeps in the bag. Its ResultHash is what a client must send
        /// back as hash to get a cacheable response.
        /// </summary>
        public class HashModel : CalraraNamedModel, ICalraraPropertyContentHashModel
        {
            public string ResultHash { get; set; }
        }

        /// <summary>
        /// In-memory bag holding at most one value per concrete model type.
        /// </summary>
        internal class PropertyBag : ICalraraPropertyBag<CalraraNamedModel>
        {
            public List<CalraraNamedModel> Values { get; } = new List<CalraraNamedModel>();

            /// <summary>
            /// Returns a copy, so later changes to Values do not affect a list already handed out.
            /// </summary>
            public ValueTask<IList<CalraraNamedModel>> GetAllValuesAsync() => ValueTask.FromResult<IList<CalraraNamedModel>>(Values.ToList());

            public ValueTask AddOrUpdateAsync(CalraraNamedModel model)
            {
                // Removes any value of the same concrete type first, so repeated Cached calls
                // replace the HashModel. The test's Single() depends on this.
                Values.RemoveAll(v => v.GetType() == model.GetType());
                Values.Add(model);
                return ValueTask.CompletedTask;
            }
        }
    }
}
