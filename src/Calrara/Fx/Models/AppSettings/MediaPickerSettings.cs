using Calrara.Fx.Models.MediaPicker;
using System.Collections.Generic;

namespace Calrara.Fx.Models.AppSettings
{
    /// <summary>
    /// The media picker's image ratios (renditions) and scalings, bound from configuration.
    /// </summary>
    public class MediaPickerSettings
    {
        /// <summary>
        /// Image ratios; their ids are the rendition ids.
        /// </summary>
        public List<MediaPickerRollupImageRatio> ImageRatios { get; set; } = new List<MediaPickerRollupImageRatio>();

        /// <summary>
        /// Image scalings; their ids are the scaling ids.
        /// </summary>
        public List<MediaPickerImageScaling> ImageScalings { get; set; } = new List<MediaPickerImageScaling>();
    }
}
