namespace Calrara.Fx.MediaPicker.StorageProvider.HttpContract
{
    /// <summary>
    /// Request to remove an image.
    /// </summary>
    public class MediaPickerRemoveImageRequest
    {
        /// <summary>
        /// Id of the image to remove.
        /// </summary>
        public int MediaPickerImageId { get; set; }
    }
}
