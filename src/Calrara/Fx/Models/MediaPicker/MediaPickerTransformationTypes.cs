namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// Kinds of image transformation.
    /// </summary>
    public enum MediaPickerTransformationTypes
    {
        /// <summary>
        /// Cropping, see MediaPickerCropTransformation.
        /// </summary>
        Crop
    }
}
