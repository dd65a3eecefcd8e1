using System.Collections.Generic;
using System.Threading.Tasks;
using Calrara.Fx.Models.MediaPicker;

namespace Calrara.Fx.MediaPicker
{
    /// <summary>
    /// Stores and reads media picker images and their settings.
    /// </summary>
    public interface IMediaPickerService
    {
        /// <summary>
        /// Gets the persisted data of an image, or null.
        /// </summary>
        ValueTask<MediaPickerPersistedImage> GetPersistedImageAsync(int calraraImageId);

        /// <summary>
        /// Gets all configured image ratios.
        /// </summary>
        ValueTask<IList<MediaPickerImageRatio>> GetAllImageRatiosAsync();

        /// <summary>
        /// Gets all configured image scalings.
        /// </summary>
        ValueTask<IList<MediaPickerImageScaling>> GetAllImageScalingsAsync();

        /// <summary>
        /// Adds a new image in the given provider context.
        /// </summary>
        ValueTask<MediaPickerImage> AddNewImageAsync<TProviderContext>(MediaPickerBase64Image originalImage, TProviderContext providerContext, MediaPickerTransformedBase64Image transformedImage, List<MediaPickerRenditionData> renditionData)
            where TProviderContext : MediaPickerStorageProviderContext, new();

        /// <summary>
        /// Gets an image, or null.
        /// </summary>
        ValueTask<MediaPickerImage> GetImageAsync(int calraraImageId);
    }
}
