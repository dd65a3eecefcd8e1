using System.Collections.Generic;
using Newtonsoft.Json;

namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// A transformed image as Base64, with the transformations applied to it.
    /// </summary>
    public class MediaPickerTransformedBase64Image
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
        {
            this.Base64 = base64;
            this.FileName = fileName;
            this.AltText = altText;
            this.Transformations = transformations;
            this.Caption = caption;
        }

        /// <summary>
        /// Image content as Base64; null when only the transformations changed.
        /// </summary>
        [JsonProperty]
        public string Base64 { get; private set; }

        /// <summary>
        /// File name of the image.
        /// </summary>
        [JsonProperty]
        public string FileName { get; private set; }

        /// <summary>
        /// Alternate text.
        /// </summary>
        [JsonProperty]
        public string AltText { get; private set; }

        /// <summary>
        /// Caption.
        /// </summary>
        [JsonProperty]
        public string Caption { get; private set; }

        /// <summary>
        /// Transformations applied to the image.
        /// </summary>
        [JsonProperty]
        public List<MediaPickerTransformation> Transformations { get; private set; }
    }
}
