namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// A stored rendition of an image.
    /// </summary>
    public class PersistedMediaPickerRendition
    {
        /// <summary>
        /// Id of the rendition (image ratio).
        /// </summary>
        public int RenditionId { get; set; }

        /// <summary>
        /// Storage file name; empty when the file must be recreated.
        /// </summary>
        public string FileName { get; set; }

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
