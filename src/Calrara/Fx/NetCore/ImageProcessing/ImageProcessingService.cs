/*
 * Resizes images from a caller's stream, and crops images read from file paths, with ImageSharp.
 * Resizing re-encodes to PNG or JPEG and reports the MIME type. Cropping saves in the format the
 * source was loaded in, either to a new in-memory stream or to a target file. Every returned
 * MemoryStream is rewound to position 0 and belongs to the caller.
 */
using Calrara.Fx.ImageProcessing;
using Calrara.Fx.Models.ImageProcessing;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Processing;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.ImageProcessing
{
    /// <summary>
    /// Crops and resizes images with ImageSharp; results keep the source format unless a scaling
    /// asks for another.
    /// </summary>
    internal class ImageProcessingService : IImageProcessingService
    {
        /// <summary>
        /// Extensions are compared lowercase and without a leading dot.
        /// </summary>
        private static readonly string[] ProcessableFileTypes = { "jpg", "jpeg", "png", "bmp", "gif" };

        public bool ValidateFileType(string fileExtension)
        {
            // For example ".PNG" becomes "png" and matches. A null extension yields null, which
            // matches nothing and returns false.
            return ProcessableFileTypes.Contains(fileExtension?.TrimStart('.').ToLowerInvariant());
        }

        public async ValueTask<(MemoryStream ImageStream, string MimeType)> ResizeImage(Stream imageStream, ScalingSettings scalingSettings)
        {
            // A stream that cannot seek is read from wherever its position currently is.
            if (imageStream.CanSeek)
                imageStream.Position = 0;

            var (image, format) = await Image.LoadWithFormatAsync(imageStream);
            using (image)
            {
                // Only images larger than the bound are shrunk; smaller ones are never enlarged.
                // For example, 4000x3000 with MaxDimension 1000 becomes 1000x750, because
                // ResizeMode.Max keeps the aspect ratio inside a 1000x1000 box.
                if (Math.Max(image.Width, image.Height) > scalingSettings.MaxDimension)
                    image.Mutate(x => x.Resize(new ResizeOptions { Mode = ResizeMode.Max, Size = new Size(scalingSettings.MaxDimension) }));

                // The caller names the file .png for PNG and .jpg for anything else.
                IImageEncoder encoder = scalingSettings.FormatTypeSettings switch
                {
                    ScalingFormatTypes.Png => new PngEncoder(),
                    ScalingFormatTypes.Jpeg => new JpegEncoder { Quality = scalingSettings.CompressQuality },
                    _ => format is PngFormat ? new PngEncoder() : new JpegEncoder { Quality = scalingSettings.CompressQuality }
                };
                // The MIME type is derived from the chosen encoder, so it always matches the bytes
                // written.
                var mimeType = encoder switch { PngEncoder => "image/png", _ => "image/jpeg" };

                var result = new MemoryStream();
                await image.SaveAsync(result, encoder);
                result.Position = 0;
                return (result, mimeType);
            }
        }

        public async ValueTask<MemoryStream> CropImageAsync(string sourceFilePath, CropArea cropArea)
        {
            // The crop area is used as given, in pixels from the top-left corner of the source.
            var (image, format) = await LoadFileAsync(sourceFilePath);
            using (image)
            {
                image.Mutate(x => x.Crop(ToRectangle(cropArea)));
                return await SaveToStreamAsync(image, format);
            }
        }

        public async ValueTask<(MemoryStream ImageStream, CropArea CropArea)> CropImageByRatioAsync(string sourceFilePath, int ratioX, int ratioY)
        {
            var (image, format) = await LoadFileAsync(sourceFilePath);
            using (image)
            {
                // The largest centred area of the ratio.
                var width = Math.Min(image.Width, (int)((long)image.Height * ratioX / ratioY));
                var height = Math.Min(image.Height, (int)((long)width * ratioY / ratioX));
                // For example, 1200x800 at 1:1 gives width min(1200, 800) = 800 and height 800, so
                // the area starts at left 200, top 0. 1000x1000 at 16:9 gives width 1000, height
                // 562 and top 219. The long casts keep the products from overflowing int. A ratio
                // of zero divides by zero.
                var cropArea = new CropArea
                {
                    PositionLeft = (image.Width - width) / 2,
                    PositionTop = (image.Height - height) / 2,
                    Width = width,
                    Height = height
                };

                image.Mutate(x => x.Crop(ToRectangle(cropArea)));
                return (await SaveToStreamAsync(image, format), cropArea);
            }
        }

        public async ValueTask CropAndSaveImageFileAsync(string sourceFilePath, string targetFilePath, CropArea cropArea)
        {
            var (image, format) = await LoadFileAsync(sourceFilePath);
            using (image)
            {
                image.Mutate(x => x.Crop(ToRectangle(cropArea)));
                // File.Create overwrites an existing target. The source format is used whatever
                // extension the target path has.
                await using var target = File.Create(targetFilePath);
                await image.SaveAsync(target, format);
            }
        }

        private static async Task<(Image Image, IImageFormat Format)> LoadFileAsync(string filePath)
        {
            // The file is closed once the image is decoded into memory, so the crop methods do not
            // hold it open.
            await using var file = File.OpenRead(filePath);
            return await Image.LoadWithFormatAsync(file);
        }

        private static async Task<MemoryStream> SaveToStreamAsync(Image image, IImageFormat format)
        {
            // Rewinding lets the caller read the result from the start without seeking.
            var result = new MemoryStream();
            await image.SaveAsync(result, format);
            result.Position = 0;
            return result;
        }

        private static Rectangle ToRectangle(CropArea cropArea)
        {
            return new Rectangle(cropArea.PositionLeft, cropArea.PositionTop, cropArea.Width, cropArea.Height);
        }
    }
}
