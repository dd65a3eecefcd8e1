using System.Collections.Generic;
using Calrara.Fx.Models.MediaPicker;

namespace Calrara.Fx.MediaPicker.StorageProvider.HttpContract
{
    /// <summary>
    /// Request to update the transformed image and renditions of an image.
    /// </summary>
    public class MediaPickerUpdateImageRequest
    {
        /// <summary>
        /// Id of the image to update.
        /// </summary>
        public int MediaPickerImageId { get; set; }

        /// <summary>
        /// The new transformed image.
        /// </summary>
        public MediaPickerTransformedBase64Image TransformedImage { get; set; }

        /// <summary>
        /// The new renditions.
        /// </summary>
        public List<MediaPickerRenditionData> RenditionData { get; set; }
    }
}
