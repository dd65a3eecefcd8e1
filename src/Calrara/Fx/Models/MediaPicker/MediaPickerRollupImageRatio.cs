namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// An image ratio given as X:Y.
    /// </summary>
    public class MediaPickerRollupImageRatio : MediaPickerImageRatio
    {
        /// <summary>
        /// Horizontal part of the ratio.
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// Vertical part of the ratio.
        /// </summary>
        public int Y { get; set; }
    }
}
