namespace Calrara.Fx.Models.ImageProcessing
{
    /// <summary>
    /// How to scale an image.
    /// </summary>
    public class ScalingSettings
    {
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
