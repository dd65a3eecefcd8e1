using System.Collections.Generic;
using Calrara.Fx.Models.MediaPicker;

namespace Calrara.Fx.MediaPicker.StorageProvider.HttpContract
{
    /// <summary>
    /// Request to add a new image.
    /// </summary>
    public class MediaPickerNewImageRequest<TProviderContext>
    {
        /// <summary>
        /// The uploaded original image.
        /// </summary>
        public MediaPickerBase64Image OriginalImage { get; set; }

        /// <summary>
        /// The context to add the image in.
        /// </summary>
        public TProviderContext ProviderContext { get; set; }

        /// <summary>
        /// The transformed image, if any.
        /// </summary>
        public MediaPickerTransformedBase64Image TransformedImage { get; set; }

        /// <summary>
        /// The renditions to create.
        /// </summary>
        public List<MediaPickerRenditionData> RenditionData { get; set; }
    }
}
