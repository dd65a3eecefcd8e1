using System;
using System.Collections.Generic;

namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// Where and how the files of a media picker image are stored.
    /// </summary>
    public class MediaPickerPersistedImageInformation
    {
        /// <summary>
        /// Folder holding the image files.
        /// </summary>
        public string PhysicalStorageFolderPath { get; set; }

        /// <summary>
        /// File extension of the original image, without dot.
        /// </summary>
        public string FileExtension { get; set; }

        /// <summary>
        /// Transformations applied to the image.
        /// </summary>
        public List<MediaPickerTransformation> Transformations { get; set; }

        /// <summary>
        /// Stored renditions.
        /// </summary>
        public List<PersistedMediaPickerRendition> Renditions { get; set; }

        /// <summary>
        /// Stored scalings.
        /// </summary>
        public List<PersistedMediaPickerScaling> Scalings { get; set; }

        /// <summary>
        /// Alternate text.
        /// </summary>
        public string ImageAlternateText { get; set; }

        /// <summary>
        /// File name as uploaded.
        /// </summary>
        public string ImageFileName { get; set; }

        /// <summary>
        /// Caption.
        /// </summary>
        public string ImageCaption { get; set; }

        /// <summary>
        /// Storage provider context the image belongs to; null for images stored before contexts
        /// existed.
        /// </summary>
        public Guid? StorageProviderContextId { get; set; }

        /// <summary>
        /// Storage file name of the original image.
        /// </summary>
        public string OriginalFileName { get; set; }

        /// <summary>
        /// Storage file name of the transformed image.
        /// </summary>
        public string TransformedImageFileName { get; set; }

        /// <summary>
        /// Storage file name of the cropped transformed image.
        /// </summary>
        public string CroppedTransformedImageFileName { get; set; }
    }
}
