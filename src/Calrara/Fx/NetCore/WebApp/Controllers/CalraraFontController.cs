/*
 * Answers GET calrara/fonts/{fileName} by asking the file-resources service for the named file
 * under the web root. It returns the file's bytes with cache, CORS and download headers. The MIME
 * type comes from the file name's extension, with application/octet-stream used when the lookup
 * gives null or empty. A missing file yields 404, and any exception yields a logged 500.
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
using System.Net.Http.Headers;

namespace Calrara.Fx.NetCore.WebApp.Controllers
{
    /// <summary>
    /// Serves font files from the web root's calrara/dist/fonts folder to anonymous callers, cached
    /// publicly for a year.
    /// </summary>
    public class CalraraFontController : ControllerBase
    {
        private IWebHostEnvironment HostingEnvironment { get; }
        public ILogger<CalraraFontController> Logger { get; }

        private ICalraraFileResourcesService CalraraFileResourcesService { get; }

        private ICalraraRequestContext CalraraRequestContext { get; }

        private IMimeTypeUtilService MimeTypeUtilService { get; }

        public CalraraFontController(
            IWebHostEnvironment hostingEnvironment,
            ILogger<CalraraFontController> logger,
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
        [Route("calrara/fonts/{fileName}")]
        [AllowAnonymous]
        public virtual IActionResult GetFontResource(
            string fileName)
        {
            try
            {
                // The folder path joins WebRootPath with a forward slash, and the service receives
                // folder and file name separately. A null result means there is no such file.
                var item = this.CalraraFileResourcesService.GetResource($"{this.HostingEnvironment.WebRootPath}/calrara/dist/fonts", fileName);

                if (item == null)
                {
                    return NotFound();
                }

                this.Response.GetTypedHeaders().CacheControl = new Microsoft.Net.Http.Headers.CacheControlHeaderValue()
                {
                    Public = true,
                    MaxAge = TimeSpan.FromSeconds(31536000)
                };
                // Allowing any origin lets pages from other origins load these fonts, and Vary on
                // Origin keeps caches from mixing responses across origins.
                this.Response.Headers["Access-Control-Allow-Origin"] = "*";
                this.Response.Headers["Vary"] = "Origin";
                // The attachment disposition carries the requested name, so a direct download is
                // saved under that name.
                var contentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = fileName
                };
                this.Response.Headers["Content-Disposition"] = contentDisposition.ToString();


                // GetExtension keeps the leading dot, so icons.woff2 gives .woff2 as the lookup
                // key.
                var extension = Path.GetExtension(fileName);
                var contentType = this.MimeTypeUtilService.GetMimeTypeFromFileExtension(extension);
                
                // A null or empty lookup result falls back to the generic binary type, so File is
                // never given an empty content type.
                if (string.IsNullOrEmpty(contentType))
                {
                    contentType = "application/octet-stream";
                }
                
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
