using Newtonsoft.Json;

namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// An uploaded image as Base64.
    /// </summary>
    public class MediaPickerBase64Image
    {
        /// <summary>
        /// Creates an empty image.
        /// </summary>
        public MediaPickerBase64Image()
        {
        }

        /// <summary>
        /// Creates an image.
        /// </summary>
        public MediaPickerBase64Image(string base64, string fileName, string altText, string caption)
        {
            this.Base64 = base64;
            this.FileName = fileName;
            this.AltText = altText;
            this.Caption = caption;
        }

        /// <summary>
        /// Image content as Base64.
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
    }
}
