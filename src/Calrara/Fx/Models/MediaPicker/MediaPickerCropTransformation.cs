namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// Crops an image to a rectangle.
    /// </summary>
    public class MediaPickerCropTransformation : MediaPickerTransformation
    {
        /// <summary>
        /// Creates a crop transformation.
        /// </summary>
        public MediaPickerCropTransformation()
        {
            this.Type = MediaPickerTransformationTypes.Crop;
        }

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
