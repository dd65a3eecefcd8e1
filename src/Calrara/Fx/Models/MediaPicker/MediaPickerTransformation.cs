using Newtonsoft.Json;

namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// A transformation applied to an image.
    /// </summary>
    [JsonConverter(typeof(MediaPickerTransformationJsonConverter))]
    public class MediaPickerTransformation
    {
        /// <summary>
        /// Kind of transformation.
        /// </summary>
        public MediaPickerTransformationTypes Type { get; set; }
    }
}
