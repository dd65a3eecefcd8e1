namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// The stored data of a media picker image.
    /// </summary>
    public class MediaPickerPersistedImage
    {
        /// <summary>
        /// File and transformation information.
        /// </summary>
        public MediaPickerPersistedImageInformation ProviderImageInformation { get; set; }

        /// <summary>
        /// Provider-specific metadata stored with the image.
        /// </summary>
        public object Metadata { get; set; }
    }
}
