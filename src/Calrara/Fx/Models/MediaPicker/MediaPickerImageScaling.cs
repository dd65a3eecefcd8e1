using Calrara.Fx.Models.ImageProcessing;

namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// A configured image scaling.
    /// </summary>
    public class MediaPickerImageScaling
    {
        /// <summary>
        /// Id of the scaling.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Largest width or height of the result, in pixels.
        /// </summary>
        public int MaxDimension { get; set; }

        /// <summary>
        /// Output format.
        /// </summary>
        public ScalingFormatTypes FormatTypeSettings { get; set; }

        /// <summary>
        /// Compression quality (0-100).
        /// </summary>
        public int CompressQuality { get; set; }
    }
}
