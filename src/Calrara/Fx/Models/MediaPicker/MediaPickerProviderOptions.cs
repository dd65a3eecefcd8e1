namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// Options of a media picker storage provider.
    /// </summary>
    public class MediaPickerProviderOptions
    {
        /// <summary>
        /// True when anonymous users may read the provider's images.
        /// </summary>
        public bool AllowAnonymousReader { get; set; }
    }
}
