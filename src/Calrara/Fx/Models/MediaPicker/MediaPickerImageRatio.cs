namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// A configured image ratio (rendition).
    /// </summary>
    public class MediaPickerImageRatio
    {
        /// <summary>
        /// Id of the ratio; used as rendition id.
        /// </summary>
        public int Id { get; set; }
    }
}
