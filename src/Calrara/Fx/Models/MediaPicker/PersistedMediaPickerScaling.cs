namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// A stored scaling of an image or of one of its renditions.
    /// </summary>
    public class PersistedMediaPickerScaling
    {
        /// <summary>
        /// Storage file name.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Id of the scaling.
        /// </summary>
        public int ScalingId { get; set; }

        /// <summary>
        /// Rendition that was scaled; null for the cropped image.
        /// </summary>
        public int? RenditionId { get; set; }
    }
}
