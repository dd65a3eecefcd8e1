namespace Calrara.Fx.MediaPicker.StorageProvider.HttpContract
{
    /// <summary>
    /// Request to copy an image into another provider context.
    /// </summary>
    public class MediaPickerCopyImageRequest<TProviderContext>
    {
        /// <summary>
        /// Id of the image to copy.
        /// </summary>
        public int MediaPickerImageId { get; set; }

        /// <summary>
        /// The context to copy the image into.
        /// </summary>
        public TProviderContext TargetProviderContext { get; set; }
    }
}
