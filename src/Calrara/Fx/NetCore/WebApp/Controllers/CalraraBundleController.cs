/*
 * Serves a bundle resource, identified by a GUID and a file type, to signed-in callers. The public
 * action hands off to GetResource, which asks the bundled-resources service for data using flags
 * from the per-request context. It then writes caching headers and returns either text or
 * Brotli-compressed bytes, depending on the concrete type of the returned data. Any exception in
 * that path, including an unrecognised data type, becomes a logged 500 response.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using Calrara.Fx.Contexts;
using Calrara.Fx.NetCore.Services;
using Calrara.Fx.NetCore.WebApp.Services;

namespace Calrara.Fx.NetCore.WebApp.Controllers
{
    public class CalraraBundleController : ControllerBase
    {
        private IWebHostEnvironment HostingEnvironment { get; }
        public ILogger<CalraraBundleController> Logger { get; }
        private ICalraraBundledResourcesService CalraraBundledResourcesService { get; }
        private ICalraraFileResourcesService CalraraFileResourcesService { get; }
        private ICalraraRequestContext CalraraRequestContext { get; }
        private IMimeTypeUtilService MimeTypeUtilService { get; }
        private ICalraraContext CalraraContext { get; }

        public CalraraBundleController(
            IWebHostEnvironment hostingEnvironment,
            ILogger<CalraraBundleController> logger,
            ICalraraContext calraraContext,
            ICalraraBundledResourcesService calraraBundledResourcesService,
            ICalraraRequestContext calraraRequestContext,
            IMimeTypeUtilService mimeTypeUtilService)
        {
            this.CalraraContext = calraraContext;

            this.HostingEnvironment = hostingEnvironment;
            this.Logger = logger;
            this.CalraraBundledResourcesService = calraraBundledResourcesService;
            this.CalraraRequestContext = calraraRequestContext;
            this.MimeTypeUtilService = mimeTypeUtilService;
        }

        [HttpGet]
        [Route("calrara/bundles/{resourceId}/{fileType}")]
        [Authorize]
        public virtual async ValueTask<IActionResult> GetBundleResource(
            Guid resourceId,
            string fileType)
        {
            // The catch turns every failure from GetResource into a bare 500 after logging the id
            // and file type, so callers never see exception details.
            try
            {
                return await GetResource(resourceId, fileType);
            }
            catch (Exception e)
            {
                this.Logger.LogError(e, $"Exception getting resource {resourceId}, filetype: {fileType}");
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        private async ValueTask<IActionResult> GetResource(Guid resourceId, string fileType)
        {
            // The request context picks the variant: its Brotli flag is passed through as is, and
            // IsDebug is inverted for the fourth argument, so a debug request passes false there.
            var data = await this.CalraraBundledResourcesService.GetBundleResource(resourceId, fileType, this.CalraraRequestContext.Brotli, !this.CalraraRequestContext.IsDebug);

            // When there is no data for the id and type, the result is 404 before any cache or
            // Vary headers are written.
            if (data == null)
            {
                return NotFound();
            }

            // 31536000 seconds is 365 days, and Public lets shared caches store the response as
            // well as the browser.
            this.Response.GetTypedHeaders().CacheControl = new CacheControlHeaderValue()
            {
                Public = true,
                MaxAge = TimeSpan.FromSeconds(31536000)
            };
            // Vary on Origin keeps shared caches from handing one origin's response to another,
            // and on Accept-Encoding from handing Brotli bytes to a client that did not ask for them.
            this.Response.Headers["Vary"] = "Origin, Accept-Encoding";
            // Text data goes out as a content result, with the MIME type looked up from the
            // fileType route value.
            if (data is ICalraraBundleStringResourceData stringResourceData)
            {
                this.Response.ContentType = this.MimeTypeUtilService.GetMimeTypeFromFileExtension(fileType);
                return Content(stringResourceData.Content);
            }
            if (data is ICalraraBundleBrotliResourceData brotliResourceData)
            {
                // The Brotli bytes are sent unchanged, so the br Content-Encoding header tells the
                // client to decompress them.
                this.Response.Headers.Append("Content-Encoding", "br");
                return new FileContentResult(brotliResourceData.Content, this.MimeTypeUtilService.GetMimeTypeFromFileExtension(fileType));
            }

            // Any other data type reaches the outer catch in GetBundleResource and becomes a 500.
            throw new Exception("Unsupported CalraraBundleResourceData");
        }
    }
}
