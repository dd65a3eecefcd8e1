namespace Calrara.Fx.Models.ImageProcessing
{
    /// <summary>
    /// Output format of a scaled image.
    /// </summary>
    public enum ScalingFormatTypes
    {
        /// <summary>
        /// Keep the source format.
        /// </summary>
        Original,

        /// <summary>
        /// JPEG.
        /// </summary>
        Jpeg,

        /// <summary>
        /// PNG.
        /// </summary>
        Png
    }
}
