using System.Collections.Generic;
using Newtonsoft.Json;

namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// A transformed image as Base64 (null when only the transformations changed), with the
    /// transformations applied to it.
    /// </summary>
    public class MediaPickerTransformedBase64Image : MediaPickerBase64Image
    {
        /// <summary>
        /// Creates an empty image.
        /// </summary>
        public MediaPickerTransformedBase64Image()
        {
        }

        /// <summary>
        /// Creates an image.
        /// </summary>
        public MediaPickerTransformedBase64Image(string base64, string fileName, string altText, List<MediaPickerTransformation> transformations, string caption)
            : base(base64, fileName, altText, caption)
        {
            this.Transformations = transformations;
        }

        /// <summary>
        /// Transformations applied to the image.
        /// </summary>
        [JsonProperty]
        public List<MediaPickerTransformation> Transformations { get; private set; }
    }
}
