using System;
using Newtonsoft.Json;

namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// A stored media picker image.
    /// </summary>
    public class MediaPickerImage : IMediaPickerImageRef
    {
        /// <summary>
        /// Creates an empty image.
        /// </summary>
        public MediaPickerImage()
        {
        }

        /// <summary>
        /// Creates an image.
        /// </summary>
        public MediaPickerImage(int calraraImageId, Guid calraraServiceId, string imageFileName, string imageAlternateText, string imageCaption)
        {
            this.CalraraImageId = calraraImageId;
            this.CalraraServiceId = calraraServiceId;
            this.ImageFileName = imageFileName;
            this.ImageAlternateText = imageAlternateText;
            this.ImageCaption = imageCaption;
        }

        /// <summary>
        /// Id of the image.
        /// </summary>
        [JsonProperty]
        public int CalraraImageId { get; private set; }

        /// <summary>
        /// Id of the service that stores the image.
        /// </summary>
        [JsonProperty]
        public Guid CalraraServiceId { get; private set; }

        /// <summary>
        /// File name of the image.
        /// </summary>
        [JsonProperty]
        public string ImageFileName { get; private set; }

        /// <summary>
        /// Alternate text.
        /// </summary>
        [JsonProperty]
        public string ImageAlternateText { get; private set; }

        /// <summary>
        /// Caption.
        /// </summary>
        [JsonProperty]
        public string ImageCaption { get; private set; }
    }
}
