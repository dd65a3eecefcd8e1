using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Calrara.Fx.Models.MediaPicker;

namespace Calrara.Fx.MediaPicker.StorageProvider
{
    /// <summary>
    /// Stores media picker image files and their renditions and scalings.
    /// </summary>
    public interface IMediaPickerFileStorageService
    {
        /// <summary>
        /// Copies an image into the target provider context.
        /// </summary>
        ValueTask<MediaPickerImage> CopyImageAsync<TTargetProviderContext>(IMediaPickerImageRef sourceMediaPickerImage, TTargetProviderContext targetProviderContext)
            where TTargetProviderContext : MediaPickerStorageProviderContext, new();

        /// <summary>
        /// Adds a new image in the given provider context.
        /// </summary>
        ValueTask<MediaPickerImage> AddNewImageAsync<TProviderContext>(MediaPickerBase64Image originalImage, TProviderContext providerContext, MediaPickerTransformedBase64Image transformedImage = null, List<MediaPickerRenditionData> renditionData = null)
            where TProviderContext : MediaPickerStorageProviderContext, new();

        /// <summary>
        /// Updates the transformed image and renditions of an image.
        /// </summary>
        ValueTask<MediaPickerImage> UpdateImageAsync(IMediaPickerImageRef mediaPickerImage, MediaPickerTransformedBase64Image transformedImage, List<MediaPickerRenditionData> renditionData);

        /// <summary>
        /// Creates the rendition files of an image that are missing.
        /// </summary>
        ValueTask EnsureRenditionsAsync(IMediaPickerImageRef mediaPickerImage);

        /// <summary>
        /// Gets an image, optionally a rendition and/or scaling of it. FileName holds the file
        /// extension of the returned image.
        /// </summary>
        ValueTask<(Stream ImageStream, string FileName)> GetImageAsync(IMediaPickerImageRef mediaPickerImage, int? renditionId, int? scalingId);

        /// <summary>
        /// Gets the original image. FileName holds its file extension.
        /// </summary>
        ValueTask<(Stream ImageStream, string FileName)> GetOriginalImageAsync(IMediaPickerImageRef mediaPickerImage);

        /// <summary>
        /// Removes an image and returns it.
        /// </summary>
        ValueTask<MediaPickerImage> RemoveImageAsync(IMediaPickerImageRef imageToRemove);
    }
}
