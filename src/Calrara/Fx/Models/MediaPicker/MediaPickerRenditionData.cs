namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// Crop area of a rendition sent by the client.
    /// </summary>
    public class MediaPickerRenditionData
    {
        /// <summary>
        /// Id of the rendition (image ratio).
        /// </summary>
        public int RenditionId { get; set; }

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
