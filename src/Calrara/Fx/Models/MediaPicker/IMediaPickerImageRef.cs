using System;

namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// Identifies a media picker image.
    /// </summary>
    public interface IMediaPickerImageRef
    {
        /// <summary>
        /// Id of the image.
        /// </summary>
        int CalraraImageId { get; }

        /// <summary>
        /// Id of the service that stores the image.
        /// </summary>
        Guid CalraraServiceId { get; }
    }
}
