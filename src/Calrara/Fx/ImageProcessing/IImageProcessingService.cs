using System.IO;
using System.Threading.Tasks;
using Calrara.Fx.Models.ImageProcessing;

namespace Calrara.Fx.ImageProcessing
{
    /// <summary>
    /// Resizes and crops images.
    /// </summary>
    public interface IImageProcessingService
    {
        /// <summary>
        /// Resizes an image; returns the new image and its MIME type.
        /// </summary>
        ValueTask<(MemoryStream ImageStream, string MimeType)> ResizeImage(Stream imageStream, ScalingSettings scalingSettings);

        /// <summary>
        /// True when the file extension (without dot) is an image type that can be processed.
        /// </summary>
        bool ValidateFileType(string fileExtension);

        /// <summary>
        /// Crops the image file to the area.
        /// </summary>
        ValueTask<MemoryStream> CropImageAsync(string sourceFilePath, CropArea cropArea);

        /// <summary>
        /// Crops the image file to the ratio; returns the image and the area used.
        /// </summary>
        ValueTask<(MemoryStream ImageStream, CropArea CropArea)> CropImageByRatioAsync(string sourceFilePath, int ratioX, int ratioY);

        /// <summary>
        /// Crops the image file to the area and saves the result to the target path.
        /// </summary>
        ValueTask CropAndSaveImageFileAsync(string sourceFilePath, string targetFilePath, CropArea cropArea);
    }
}
