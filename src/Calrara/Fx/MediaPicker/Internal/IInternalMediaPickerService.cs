using System;
using System.Threading.Tasks;
using Calrara.Fx.Models.MediaPicker;

namespace Calrara.Fx.MediaPicker.Internal
{
    /// <summary>
    /// Persistence operations of the media picker service used by storage implementations.
    /// </summary>
    public interface IInternalMediaPickerService
    {
        /// <summary>
        /// Replaces the stored information of an image.
        /// </summary>
        ValueTask UpdatePersistedImageInformationAsync(int calraraImageId, MediaPickerPersistedImageInformation persistedImageInformation);

        /// <summary>
        /// Stores the information of a new image and returns the image with its new id.
        /// </summary>
        ValueTask<MediaPickerImage> AddPersistedImageInformationAsync(Guid calraraServiceId, MediaPickerPersistedImageInformation persistedImageInformation, object metadata);

        /// <summary>
        /// Removes the stored information of an image.
        /// </summary>
        ValueTask RemovePersistedImageAsync(int calraraImageId);
    }
}
