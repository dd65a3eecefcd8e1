using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using Calrara.Fx.MediaPicker.StorageProvider;
using Calrara.Fx.MediaPicker.StorageProvider.HttpContract;
using Calrara.Fx.Models.MediaPicker;
using Calrara.Fx.Models.Shared;
using Calrara.Fx.NetCore.Services;
using Calrara.Fx.Tenant;
using Calrara.Fx.Utilities;
using System;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.Controllers.MediaPicker
{
    /// <summary>Media picker storage API.</summary>
    public class CalraraMediaPickerStorageController : ControllerBase
    {
        #region Variables and properties

        /// <summary> Gets the media picker file storage service. </summary>
        private IMediaPickerFileStorageService MediaPickerFileStorageService { get; }

        /// <summary> Gets the logger. </summary>
        private ILogger<CalraraMediaPickerStorageController> Logger { get; }

        /// <summary> Gets the MIME type util service. </summary>
        private IMimeTypeUtilService MimeTypeUtilService { get; }

        /// <summary> Gets the current CalraraServiceId. </summary>
        private Guid CurrentCalraraSeriveId { get; }

        #endregion

        #region Constructor

        /// <summary> Creates an instance of the <see cref="CalraraMediaPickerStorageController"/>.</summary>
        /// <param name="mediaPickerFileStorageService">Media picker file storage service.</param>
        /// <param name="logger"><see cref="ILogger" />.</param>
        /// <param name="mimeTypeUtilService">Mime type util service.</param>
        /// <param name="calraraServices">Calrara services.</param>
        public CalraraMediaPickerStorageController(
            IMediaPickerFileStorageService mediaPickerFileStorageService,
            ILogger<CalraraMediaPickerStorageController> logger,
            IMimeTypeUtilService mimeTypeUtilService,
            ICalraraServices calraraServices)
        {
            // The service id is read once per request at construction, so every image reference
            // made by this controller is bound to the service current for that request.
            MediaPickerFileStorageService = mediaPickerFileStorageService;
            Logger = logger;
            MimeTypeUtilService = mimeTypeUtilService;
            CurrentCalraraSeriveId = calraraServices.Current.Id;
        }

        #endregion

        #region Methods

        /// <summary>Copies an image.</summary>
        /// <param name="copyImageRequest">Copy image request.</param>
        /// <returns>API response with the new image as MediaPickerImage in payload if successful operation, otherwise ApiErrorDetails.</returns>
        [HttpPost]
        [Route("api/mediapicker/image/{mediaPickerImageId}/copy")]
        public async ValueTask<ApiResponse<MediaPickerImage>> CopyImageAsync([FromBody] MediaPickerCopyImageRequest<GenericStorageContext> copyImageRequest)
        {
            try
            {
                // The id in the route is not bound; the id inside the body is the one used, so the
                // two can differ without error.
                return ApiUtils.CreateSuccessResponse(await MediaPickerFileStorageService.CopyImageAsync(CreateImageRef(copyImageRequest.MediaPickerImageId), copyImageRequest.TargetProviderContext));
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, exception.Message);
                return ApiUtils.CreateErrorResponse<MediaPickerImage>(exception);
            }
        }

        /// <summary> Adds a new image.</summary>
        /// <param name="newImageRequest">New image request.</param>
        /// <returns>API response with the new image as MediaPickerImage in payload if successful operation, otherwise ApiErrorDetails.</returns>
        [HttpPost]
        [Route("api/mediapicker/image")]
        [RequestSizeLimit(40000000)]
        public async ValueTask<ApiResponse<MediaPickerImage>> NewImageAsync([FromBody] MediaPickerNewImageRequest<GenericStorageContext> newImageRequest)
        {
            try
            {
                // The request size limit of 40000000 bytes (about 40 MB) applies only here,
                // because the body carries the original and the transformed image inline.
                return ApiUtils.CreateSuccessResponse(await MediaPickerFileStorageService.AddNewImageAsync(newImageRequest.OriginalImage, newImageRequest.ProviderContext, newImageRequest.TransformedImage, newImageRequest.RenditionData));
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, exception.Message);
                return ApiUtils.CreateErrorResponse<MediaPickerImage>(exception);
            }
        }

        /// <summary> Updates an image.</summary>
        /// <param name="updateImageRequest">Update image request.</param>
        /// <returns>API response with the updated image as MediaPickerImage in payload if successful operation, otherwise ApiErrorDetails.</returns>
        [HttpPut]
        [Route("api/mediapicker/image")]
        public async ValueTask<ApiResponse<MediaPickerImage>> UpdateImageAsync([FromBody] MediaPickerUpdateImageRequest updateImageRequest)
        {
            try
            {
                // The route has no image id, so the body's MediaPickerImageId alone names the
                // image to update; it is scoped to the current service like the other calls.
                return ApiUtils.CreateSuccessResponse(await MediaPickerFileStorageService.UpdateImageAsync(CreateImageRef(updateImageRequest.MediaPickerImageId), updateImageRequest.TransformedImage, updateImageRequest.RenditionData));
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, exception.Message);
                return ApiUtils.CreateErrorResponse<MediaPickerImage>(exception);
            }
        }

        /// <summary> Ensure renditions for an image asynchronously.</summary>
        /// <param name="mediaPickerImageId">Media picker image id.</param>
        /// <returns>API response with success in payload if successful operation, otherwise ApiErrorDetails.</returns>
        [HttpPost]
        [Route("api/mediapicker/image/{mediaPickerImageId}/ensurerenditions")]
        public async ValueTask<ApiResponse> EnsureRenditionsAsync(int mediaPickerImageId)
        {
            try
            {
                // Only success or failure is returned; any generated renditions are fetched later
                // through GetImage.
                await MediaPickerFileStorageService.EnsureRenditionsAsync(CreateImageRef(mediaPickerImageId));

                return ApiUtils.CreateSuccessResponse();
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, exception.Message);
                return ApiUtils.CreateErrorResponse(exception);
            }
        }

        /// <summary> Gets an image.</summary>
        /// <param name="mediaPickerImageId">Media picker image id.</param>
        /// <param name="renditionId">Rendition id that represent rendition width.</param>
        /// <param name="scalingId">Scaling id that represent scaling.</param>
        /// <returns>Image for the given image id otherwise an error message with internal server error status.</returns>
        [HttpGet]
        [Route("api/mediapicker/image/{mediaPickerImageId}")]
        public async ValueTask<IActionResult> GetImage(int mediaPickerImageId, int? renditionId, int? scalingId)
        {
            try
            {
                // A null renditionId or scalingId is passed on as is, so the storage service picks
                // the default variant; Item1 is the content and Item2 the file extension used for
                // the MIME type.
                var file = await MediaPickerFileStorageService.GetImageAsync(CreateImageRef(mediaPickerImageId), renditionId, scalingId);

                // The response may be cached publicly for 365 days, so an updated image is only
                // seen under a new URL; this relies on image content at a given id and rendition
                // not changing in place.
                Response.GetTypedHeaders().CacheControl = new CacheControlHeaderValue()
                {
                    Public = true,
                    MaxAge = TimeSpan.FromDays(365)
                };

                // The content type comes from the extension, not from the bytes, so a wrong
                // extension yields a wrong MIME type.
                return File(file.Item1, MimeTypeUtilService.GetMimeTypeFromFileExtension(file.Item2));
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, exception.Message);
                // Image routes return a raw 500 with a fixed text rather than an ApiResponse,
                // because the caller expects file content and the exception text is kept out of
                // the response.
                return StatusCode(StatusCodes.Status500InternalServerError, "Error when getting image.");
            }
        }

        /// <summary> Gets an image with a friendly url.</summary>
        /// <param name="mediaPickerImageId">Media picker image id.</param>
        /// <param name="renditionId">Rendition id that represent rendition width.</param>
        /// <param name="scalingId">Scaling id that represent scaling.</param>
        /// <returns>Image for the given image id otherwise an error message with internal server error status.</returns>
        [HttpGet]
        [Route("api/mediapicker/image/{mediaPickerImageId}/{friendlyUrl}")]
        public async ValueTask<IActionResult> GetImageWithFriendlyUrl(int mediaPickerImageId, int? renditionId, int? scalingId)
        {
            // The friendlyUrl segment is only for readable links and is never read; any value
            // gives the same image as GetImage.
            try
            {
                var file = await MediaPickerFileStorageService.GetImageAsync(CreateImageRef(mediaPickerImageId), renditionId, scalingId);

                Response.GetTypedHeaders().CacheControl = new CacheControlHeaderValue()
                {
                    Public = true,
                    MaxAge = TimeSpan.FromDays(365)
                };

                return File(file.Item1, MimeTypeUtilService.GetMimeTypeFromFileExtension(file.Item2));
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, exception.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, "Error when getting image.");
            }
        }

        /// <summary> Gets an original image.</summary>
        /// <param name="mediaPickerImageId">Media picker image id.</param>
        /// <returns>Original image for the given image id otherwise an error message with internal server error status.</returns>
        [HttpGet]
        [Route("api/mediapicker/image/original/{mediaPickerImageId}")]
        public async ValueTask<IActionResult> GetOriginalImage(int mediaPickerImageId)
        {
            try
            {
                // The original upload is returned without rendition or scaling, under the same
                // year-long public caching as the renditions.
                var file = await MediaPickerFileStorageService.GetOriginalImageAsync(CreateImageRef(mediaPickerImageId));

                Response.GetTypedHeaders().CacheControl = new CacheControlHeaderValue()
                {
                    Public = true,
                    MaxAge = TimeSpan.FromDays(365)
                };

                return File(file.Item1, MimeTypeUtilService.GetMimeTypeFromFileExtension(file.Item2));
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, exception.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, "Error when getting original image.");
            }
        }

        /// <summary> Removes an image.</summary>
        /// <param name="removeImageRequest">Remove image request.</param>
        /// <returns>API response with the removed image as MediaPickerImage in payload if successful operation, otherwise ApiErrorDetails.</returns>
        [HttpPost]
        [Route("api/mediapicker/image/{mediaPickerImageId}/remove")]
        public async ValueTask<ApiResponse<MediaPickerImage>> RemoveImageAsync([FromBody] MediaPickerRemoveImageRequest removeImageRequest)
        {
            try
            {
                // As with copy, the route id is ignored and the body id decides which image is
                // removed.
                return ApiUtils.CreateSuccessResponse(await MediaPickerFileStorageService.RemoveImageAsync(CreateImageRef(removeImageRequest.MediaPickerImageId)));
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, exception.Message);
                return ApiUtils.CreateErrorResponse<MediaPickerImage>(exception);
            }
        }

        /// <summary> Create an image reference.</summary>
        /// <param name="mediaPickerImageId">Media picker image id.</param>
        /// <returns>Media picker image ref.</returns>
        private MediaPickerImageRef CreateImageRef(int mediaPickerImageId)
        {
            // Every reference pairs the numeric id with the current service id, so an id from
            // another service does not resolve to that service's image.
            return new MediaPickerImageRef(mediaPickerImageId, CurrentCalraraSeriveId);
        }

        #endregion

        #region Nested types

        /// <inheritdoc/>
        public class GenericStorageContext : MediaPickerStorageProviderContext
        {
            /// <summary> Gets or sets the Calrara service id. </summary>
            public override Guid CalraraServiceId { get; protected set; }

            /// <summary> Gets or sets the storage provider context id. </summary>
            public override Guid StorageProviderContextId { get; protected set; }
        }

        #endregion
    }
}
