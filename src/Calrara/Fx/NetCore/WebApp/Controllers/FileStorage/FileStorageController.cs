/*
 * Exposes HTTP endpoints that pass file metadata and content operations for one metadata type to
 * an injected file storage service. Each action either builds a FileReference from fileId,
 * metadataTypeId and calraraServiceId or deserializes JSON from a form field, awaits the service,
 * and wraps the result in an ApiResponse. Any exception is logged and turned into an error
 * response instead of propagating. The two download actions return the raw content stream instead.
 * They load the stored metadata first so the stored file name drives the MIME type, and they
 * answer failures with 400 Bad Request carrying the exception message.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json;
using Calrara.Fx.NetCore.FileStorage;
using Calrara.Fx.FileStorage.HttpContract.FileStorageService;
using Calrara.Fx.Models.FileStorage;
using Calrara.Fx.Models.Shared;
using Calrara.Fx.Utilities;
using System;
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using Calrara.Fx.NetCore.Services;
using Microsoft.EntityFrameworkCore.Metadata;
using System.IO;

namespace Calrara.Fx.NetCore.WebApp.Controllers.FileStorage
{
  /// <summary>
  /// Both limits equal 200 MiB: 200 × 1024 × 1024 = 209,715,200 bytes, so a multipart upload is
  /// capped at the same size as the whole request body.
  /// </summary>
  [Route("api/omniafilestorage")]
  [RequestSizeLimit(200L * (1024L * 1024L))]
  [RequestFormLimits(MultipartBodyLengthLimit = 209715200)]
  public class FileStorageController<TFileMetadataType> : ControllerBase, Interface<TFileMetadataType> where TFileMetadataType : FileMetadata, new()
  {
    private IFileStorageService<TFileMetadataType> FileStorageService { get; }
    private ILogger<FileStorageController<TFileMetadataType>> Logger { get; }
    private IMimeTypeUtilService MimeTypeUtilService { get; }

    public FileStorageController(IFileStorageService<TFileMetadataType> fileStorageService, ILogger<FileStorageController<TFileMetadataType>> logger, IMimeTypeUtilService mimeTypeUtilService)
    {
      this.FileStorageService = fileStorageService;
      Logger = logger;
      MimeTypeUtilService = mimeTypeUtilService;
    }

    /// <summary>
    /// Returns only the persisted metadata record; the content itself is served by GetFileAsync on
    /// the file route.
    /// </summary>
    [HttpGet]
    public async Task<ApiResponse<IPersistedFile<TFileMetadataType>>> GetAsync(string fileId, Guid metadataTypeId, Guid calraraServiceId)
    {
      try
      {
        var media = await FileStorageService.GetAsync(new FileReference(fileId, metadataTypeId, calraraServiceId));

        return ApiUtils.CreateSuccessResponse(media);
      }
      catch (Exception e)
      {
        Logger.LogError(e, e.Message);
        return ApiUtils.CreateErrorResponse<IPersistedFile<TFileMetadataType>>(e);
      }
    }

    /// <summary>
    /// Updates metadata only, from the JSON body; replacing the content goes through the form-based
    /// PUT on the file route.
    /// </summary>
    [HttpPut]
    public async Task<ApiResponse<IPersistedFile<TFileMetadataType>>> UpdateAsync([FromBody] IPersistedFile<TFileMetadataType> fileToUpdate)
    {
      try
      {
        var media = await FileStorageService.UpdateAsync(fileToUpdate);

        return ApiUtils.CreateSuccessResponse(media);
      }
      catch (Exception e)
      {
        Logger.LogError(e, e.Message);
        return ApiUtils.CreateErrorResponse<IPersistedFile<TFileMetadataType>>(e);
      }
    }

    /// <summary>
    /// Whatever the service's DeleteAsync returns is sent back as the response payload.
    /// </summary>
    [HttpDelete]
    public async Task<ApiResponse<IPersistedFile<TFileMetadataType>>> DeleteAsync(string fileId, Guid metadataTypeId, Guid calraraServiceId)
    {
      try
      {
        var media = await FileStorageService.DeleteAsync(new FileReference(fileId, metadataTypeId, calraraServiceId));

        return ApiUtils.CreateSuccessResponse(media);
      }
      catch (Exception e)
      {
        Logger.LogError(e, e.Message);
        return ApiUtils.CreateErrorResponse<IPersistedFile<TFileMetadataType>>(e);
      }
    }

    [HttpPost]
    [Route("file")]
    public async Task<ApiResponse<IPersistedFile<TFileMetadataType>>> CreateFileAsync([FromForm] IFormFile content, [FromForm] string metadataJson)
    {
      try
      {
        // The metadata arrives as a JSON string in a form field beside the uploaded file; a
        // malformed string throws here and ends in the catch block's error response.
        TFileMetadataType metadata = JsonConvert.DeserializeObject<TFileMetadataType>(metadataJson);
        // The upload stream is handed straight to the service, which reads it during CreateAsync.
        Stream contentStream = content.OpenReadStream();
        var media = await FileStorageService.CreateAsync(metadata, contentStream);

        return ApiUtils.CreateSuccessResponse(media);
      }
      catch (Exception e)
      {
        Logger.LogError(e, e.Message);
        return ApiUtils.CreateErrorResponse<IPersistedFile<TFileMetadataType>>(e);
      }
    }

    [HttpPut]
    [Route("file")]
    public async Task<ApiResponse<IPersistedFile<TFileMetadataType>>> UpdateFileAsync([FromForm] IFormFile content, [FromForm] string fileToUpdateJson)
    {
      try
      {
        IPersistedFile<TFileMetadataType> fileToUpdate = JsonConvert.DeserializeObject<IPersistedFile<TFileMetadataType>>(fileToUpdateJson);
        Stream contentStream = content.OpenReadStream();
        var media = await FileStorageService.UpdateAsync(fileToUpdate, contentStream);

        return ApiUtils.CreateSuccessResponse(media);
      }
      catch (Exception e)
      {
        Logger.LogError(e, e.Message);
        return ApiUtils.CreateErrorResponse<IPersistedFile<TFileMetadataType>>(e);
      }
    }

    [HttpGet]
    [Route("file")]
    public async Task<IActionResult> GetFileAsync(string fileId, Guid metadataTypeId, Guid calraraServiceId, string fileDownloadName)
    {
      try
      {
        var fileRef = new FileReference(fileId, metadataTypeId, calraraServiceId);
        // Metadata is loaded before the content so the stored file name is available for the MIME
        // type and as the fallback download name.
        var persistedFile = await FileStorageService.GetAsync(fileRef);
        var contentStream = await FileStorageService.GetFileAsync(fileRef);

        // A supplied download name is URL-decoded, e.g. report%20v2.pdf becomes report v2.pdf; an
        // empty or whitespace name falls back to the stored file name.
        var fileNameToUse = string.IsNullOrWhiteSpace(fileDownloadName) ? persistedFile.Metadata.FileName : HttpUtility.UrlDecode(fileDownloadName);

        // The MIME type comes from the stored file name's extension, not from the download name,
        // and passing a download name makes ASP.NET Core send the file as an attachment.
        return File(contentStream, MimeTypeUtilService.GetMimeTypeFromFileExtension(Path.GetExtension(persistedFile.Metadata.FileName)), fileNameToUse);
      }
      catch (Exception e)
      {
        Logger.LogError(e, e.Message);
        // Unlike the ApiResponse actions, failures here surface as 400 Bad Request carrying the
        // exception text.
        return BadRequest(e.Message);
      }
    }

    [HttpGet]
    [Route("file/open")]
    public async Task<IActionResult> GetFileForOpenAsync(string fileId, Guid metadataTypeId, Guid calraraServiceId, string fileDownloadName)
    {
      try
      {
        var fileRef = new FileReference(fileId, metadataTypeId, calraraServiceId);
        var persistedFile = await FileStorageService.GetAsync(fileRef);
        var contentStream = await FileStorageService.GetFileAsync(fileRef);

        var fileNameToUse = string.IsNullOrWhiteSpace(fileDownloadName) ? persistedFile.Metadata.FileName : HttpUtility.UrlDecode(fileDownloadName);

        // No download name is passed to File, so no attachment header is set; Content-Disposition
        // is added below as inline, letting the browser display the file rather than save it.
        var response = File(contentStream, MimeTypeUtilService.GetMimeTypeFromFileExtension(Path.GetExtension(persistedFile.Metadata.FileName)));

        var contentDispositionHeaderValue = new ContentDispositionHeaderValue("inline") {
            FileName = fileNameToUse
        };
        Response.Headers.Append("Content-Disposition", contentDispositionHeaderValue.ToString());
        return response;
      }
      catch (Exception e)
      {
        Logger.LogError(e, e.Message);
        return BadRequest(e.Message);
      }
    }

    [HttpPost()]
    [Route("movefiles")]
    public async Task<ApiResponse> MoveFilesAsync(string sourceStorageFolderPath, string targetStorageFolderPath)
    {
      try
      {
        // Moves files from one storage folder path to another; the response carries only the OK
        // status, with no file data.
        await FileStorageService.MoveFilesAsync(sourceStorageFolderPath, targetStorageFolderPath);

        return ApiUtils.CreateSuccessResponse(HttpStatusCode.OK);
      }
      catch (Exception e)
      {
        Logger.LogError(e, e.Message);
        return ApiUtils.CreateErrorResponse(e);
      }
    }
  }
}
