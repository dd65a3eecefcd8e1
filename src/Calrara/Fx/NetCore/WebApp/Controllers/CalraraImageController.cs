/*
 * Answers GET calrara/images/{fileName} without authentication by fetching the named file from the
 * web root's image folder through the file-resources service. A null result gives 404. Otherwise a
 * year-long public Cache-Control header is set and the bytes go out with a MIME type chosen from
 * the file extension. Exceptions are logged with the file name and turned into a 500.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Calrara.Fx.NetCore.Services;
using Calrara.Fx.NetCore.WebApp.Services;
using System.IO;
using Microsoft.Net.Http.Headers;

namespace Calrara.Fx.NetCore.WebApp.Controllers
{
    /// <summary>
    /// Serves images from the web root's calrara/dist/images folder to anonymous callers, cached
    /// publicly for a year.
    /// </summary>
    public class CalraraImageController : ControllerBase
    {
        private IWebHostEnvironment HostingEnvironment { get; }
        public ILogger<CalraraImageController> Logger { get; }

        private ICalraraFileResourcesService CalraraFileResourcesService { get; }

        private ICalraraRequestContext CalraraRequestContext { get; }

        private IMimeTypeUtilService MimeTypeUtilService { get; }

        public CalraraImageController(
            IWebHostEnvironment hostingEnvironment,
            ILogger<CalraraImageController> logger,
            ICalraraFileResourcesService calraraFileResourcesService,
            ICalraraRequestContext calraraRequestContext,
            IMimeTypeUtilService mimeTypeUtilService)
        {
            this.HostingEnvironment = hostingEnvironment;
            this.Logger = logger;
            this.CalraraFileResourcesService = calraraFileResourcesService;
            this.CalraraRequestContext = calraraRequestContext;
            this.MimeTypeUtilService = mimeTypeUtilService;
        }

        [HttpGet]
        [Route("calrara/images/{fileName}")]
        [AllowAnonymous]
        public virtual IActionResult GetImageResource(
            string fileName)
        {
            try
            {
                // Folder and file name are passed to the service separately, and the folder path
                // joins WebRootPath with a forward slash.
                var item = this.CalraraFileResourcesService.GetResource($"{this.HostingEnvironment.WebRootPath}/calrara/dist/images", fileName);

                if (item == null)
                {
                    return NotFound();
                }

                // 31536000 seconds is 365 days. Unlike the font route, this one adds no CORS, Vary
                // or Content-Disposition headers.
                this.Response.GetTypedHeaders().CacheControl = new CacheControlHeaderValue()
                {
                    Public = true,
                    MaxAge = TimeSpan.FromSeconds(31536000)
                };

                // The extension keeps its dot, so logo.png gives .png, and the looked-up type goes
                // straight to File.
                var extension = Path.GetExtension(fileName);
                var contentType = this.MimeTypeUtilService.GetMimeTypeFromFileExtension(extension);

                return File(item, contentType);
            }
            catch (Exception e)
            {
                this.Logger.LogError(e, "Exception getting resource " + fileName);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }
    }
}
