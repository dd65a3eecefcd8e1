using System;
using Newtonsoft.Json;

namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// Reference to a media picker image.
    /// </summary>
    public class MediaPickerImageRef : IMediaPickerImageRef
    {
        /// <summary>
        /// Creates an empty reference.
        /// </summary>
        public MediaPickerImageRef()
        {
        }

        /// <summary>
        /// Creates a reference.
        /// </summary>
        public MediaPickerImageRef(int calraraImageId, Guid calraraServiceId)
        {
            this.CalraraImageId = calraraImageId;
            this.CalraraServiceId = calraraServiceId;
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
    }
}
