namespace Calrara.Fx.Models.ImageProcessing
{
    /// <summary>
    /// A rectangle of an image, in pixels.
    /// </summary>
    public class CropArea
    {
        /// <summary>
        /// Left edge.
        /// </summary>
        public int PositionLeft { get; set; }

        /// <summary>
        /// Top edge.
        /// </summary>
        public int PositionTop { get; set; }

        /// <summary>
        /// Width.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Height.
        /// </summary>
        public int Height { get; set; }
    }
}
