using Calrara.Fx.Caching;
using Calrara.Fx.ImageProcessing;
using Calrara.Fx.MediaPicker;
using Calrara.Fx.MediaPicker.Internal;
using Calrara.Fx.MediaPicker.StorageProvider;
using Calrara.Fx.Models.ImageProcessing;
using Calrara.Fx.Models.MediaPicker;
using Calrara.Fx.Tenant;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.MediaPicker
{
    /// <summary>
    /// Stores media picker images as files in the folder given by the storage provider context. It
    /// keeps the persisted record's file names for the original, transformed, cropped, rendition
    /// and scaling files in step with what is on disk.
    /// </summary>
    internal class MediaPickerFileStorageService : IMediaPickerFileStorageService
    {
        internal delegate IMediaPickerService IMediaPickerServiceResolverFunc();

        /// <summary>
        /// This is 100 KiB (102400 bytes). Rendition files above it are resized with MaxDimension
        /// 1280 at quality 75; smaller ones are saved unchanged.
        /// </summary>
        private const long ImageMaximumSizeInByte = 102400;

        private IMediaPickerServiceResolverFunc MediaPickerServiceResolver { get; }
        private IList<IMediaPickerStorageContextProvider> AllRegisteredStorageContextProviders { get; }

        /// <summary>
        /// Resolved through the delegate on every access rather than held.
        /// </summary>
        private IMediaPickerService MediaPickerService => MediaPickerServiceResolver();
        private IImageProcessingService ImageProcessingService { get; }
        private ICalraraServices CalraraServices { get; }
        private ICalraraCacheWithKeyHelper<ICalraraSynchronizedMemoryCache> CacheHelper { get; }

        private IMediaPickerServiceResolverFunc MediaPickerServiceResolverFunc { get; }

        public MediaPickerFileStorageService(IMediaPickerServiceResolverFunc mediaPickerServiceResolver, IList<IMediaPickerStorageContextProvider> allRegisteredStorageContextProviders, IImageProcessingService imageProcessingService, ICalraraServices calraraServices, CalraraTargetedSynchronizedMemoryCache calraraSynchronizedMemoryCache)
        {
            this.MediaPickerServiceResolver = mediaPickerServiceResolver;
            this.AllRegisteredStorageContextProviders = allRegisteredStorageContextProviders;
            this.MediaPickerServiceResolverFunc = mediaPickerServiceResolver;
            this.ImageProcessingService = imageProcessingService;
            this.CalraraServices = calraraServices;
            this.CacheHelper = ((CalraraTargetedSynchronizedMemoryCache)calraraSynchronizedMemoryCache).Instance.AddKeyHelper(this);
        }

        /// <summary>
        /// Returns the same stream when it is at or under ImageMaximumSizeInByte. For example, a
        /// 150000 byte crop is resized and a 90000 byte one is not.
        /// </summary>
        private async ValueTask<MemoryStream> ScaleImageRenditionIfNeeded(MemoryStream imageRenditionStream)
        {
            if (imageRenditionStream.Length > ImageMaximumSizeInByte)
            {
                var (resizedImageStream, _) = await this.ImageProcessingService.ResizeImage(imageRenditionStream, new ScalingSettings
                {
                    MaxDimension = 1280,
                    FormatTypeSettings = ScalingFormatTypes.Original,
                    CompressQuality = 75
                });

                return resizedImageStream;
            }

            return imageRenditionStream;
        }

        /// <summary>
        /// Recreates a rendition whose stored file is missing, using the stored crop area on the
        /// transformed image.
        /// </summary>
        private async ValueTask<Stream> CreateNotExistedFileImageRenditionAsync(IMediaPickerImageRef mediaPickerImage, MediaPickerPersistedImage persistedImage, PersistedMediaPickerRendition renditionData)
        {
            // A null ratio or an unsupported type makes this return the transformed image instead
            // of a crop.
            var ratio = await GetRollupImageRatioAsync(renditionData.RenditionId);

            Stream? imageStream = null;

            var fileExtension = Path.GetExtension(persistedImage.ProviderImageInformation.OriginalFileName).TrimStart('.');
            if (ratio.IsNotNull() && this.ImageProcessingService.ValidateFileType(fileExtension))
            {
                var fileNameData = await this.CacheHelper.Instance
                                             .GetOrSetDependencyCacheAsync(this.GetNotExistedFileImageRenditionCacheKey(mediaPickerImage, renditionData.RenditionId), async cacheEntry =>
                                             {
                                                 // The crop is cut again from the transformed image
                                                 // using the stored area, then saved under the
                                                 // rendition's recorded file name so later reads find
                                                 // it.
                                                 var imageRenditionStream = await this.ImageProcessingService.CropImageAsync(Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, persistedImage.ProviderImageInformation.TransformedImageFileName), new CropArea
                                                 {
                                                     PositionLeft = renditionData.PositionLeft,
                                                     PositionTop = renditionData.PositionTop,
                                                     Width = renditionData.Width,
                                                     Height = renditionData.Height
                                                 });

                                                 await this.SaveFile(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, renditionData.FileName, imageRenditionStream.ToArray());
                                                 imageStream = imageRenditionStream;

                                                 // The entry lives 60 seconds. Calls for the same
                                                 // image and rendition within that window get the
                                                 // cached file name and open the saved file rather
                                                 // than cropping again.
                                                 cacheEntry.AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(60);

                                                 return renditionData.FileName;
                                             });

                // imageStream is assigned only inside the cache factory. Null here means the file
                // name came from an entry cached by an earlier call, so the rendition is read back
                // from disk instead of being cropped again.
                if (imageStream == null)
                {
                    imageStream = File.OpenRead(Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, fileNameData.Value));
                }
            }
            else
            {
                imageStream = File.OpenRead(Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, persistedImage.ProviderImageInformation.TransformedImageFileName));
            }

            return imageStream;
        }

        private string GetNotExistedFileImageRenditionCacheKey(IMediaPickerImageRef mediaPickerImage, int renditionId)
        {
            // The key joins a tag, the image id and the rendition id, e.g.
            // "NotExistedFileImageRendition", "42", "3".
            return this.CacheHelper.CreateKey(new[] { "NotExistedFileImageRendition", mediaPickerImage.CalraraImageId.ToString(), renditionId.ToString() });
        }

        /// <summary>
        /// Cuts a new rendition for a roll-up ratio id that has no stored rendition, records it and
        /// saves its file.
        /// </summary>
        private async ValueTask<Tuple<Stream, string>> CreateImageRenditionForNewRatioAsync(IMediaPickerImageRef mediaPickerImage, MediaPickerPersistedImage persistedImage, int imageRatioId)
        {
            MediaPickerRollupImageRatio imageRatio = await this.GetRollupImageRatioAsync(imageRatioId);

            var resultFileName = string.Empty;
            Stream? imageStream = null;

            var fileExtension = Path.GetExtension(persistedImage.ProviderImageInformation.OriginalFileName).TrimStart('.');
            if (imageRatio.IsNotNull() && this.ImageProcessingService.ValidateFileType(fileExtension))
            {
                var fileNameData = await this.CacheHelper.Instance
                                            .GetOrSetDependencyCacheAsync(this.GetImageRenditionForNewRatioCacheKey(mediaPickerImage, imageRatioId), async cacheEntry =>
                                            {
                                                var (imageRenditionStream, newCropArea) = await this.ImageProcessingService.CropImageByRatioAsync(
                                                    Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, persistedImage.ProviderImageInformation.TransformedImageFileName), imageRatio.X, imageRatio.Y);
                                                // Ratio-based and ensured renditions go through
                                                // scaling. A crop recreated in
                                                // CreateNotExistedFileImageRenditionAsync is saved
                                                // at full size.
                                                imageRenditionStream = await this.ScaleImageRenditionIfNeeded(imageRenditionStream);

                                                imageStream = imageRenditionStream;

                                                if (persistedImage.ProviderImageInformation.Renditions == null)
                                                {
                                                    persistedImage.ProviderImageInformation.Renditions = new List<PersistedMediaPickerRendition>();
                                                }

                                                // Image 42, ratio 7 and original "42.png" give
                                                // "42-rendition-7.png".
                                                resultFileName = this.GetImageRendionFileName(mediaPickerImage, imageRatioId, Path.GetExtension(persistedImage.ProviderImageInformation.OriginalFileName).TrimStart('.'));
                                                persistedImage.ProviderImageInformation.Renditions.Add(new PersistedMediaPickerRendition
                                                {
                                                    RenditionId = imageRatioId,
                                                    FileName = resultFileName,
                                                    PositionLeft = newCropArea.PositionLeft,
                                                    PositionTop = newCropArea.PositionTop,
                                                    Width = newCropArea.Width,
                                                    Height = newCropArea.Height,
                                                });

                                                // The file is written before the record update, so
                                                // if SaveFile throws the record is not updated.
                                                await this.SaveFile(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, resultFileName, imageRenditionStream.ToArray());

                                                await (MediaPickerService as IInternalMediaPickerService).UpdatePersistedImageInformationAsync(mediaPickerImage.CalraraImageId, persistedImage.ProviderImageInformation);

                                                // The rendition is appended and the record updated
                                                // only when the factory runs, not when the file name
                                                // comes from the cache.
                                                cacheEntry.AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(60);

                                                return resultFileName;
                                            });

                // A null stream means the factory did not run on this call; the file saved under
                // the cached name is opened and its name returned.
                if (imageStream == null)
                {
                    resultFileName = fileNameData.Value;
                    imageStream = File.OpenRead(Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, fileNameData.Value));
                }
            }
            else
            {
                resultFileName = persistedImage.ProviderImageInformation.TransformedImageFileName;
                imageStream = File.OpenRead(Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, persistedImage.ProviderImageInformation.TransformedImageFileName));
            }

            return new Tuple<Stream, string>(imageStream, resultFileName);
        }

        private string GetImageRenditionForNewRatioCacheKey(IMediaPickerImageRef mediaPickerImage, int imageRatioId)
        {
            return this.CacheHelper.CreateKey(new[] { "ImageRenditionForNewRatio", mediaPickerImage.CalraraImageId.ToString(), imageRatioId.ToString() });
        }

        private async ValueTask<Tuple<Stream, string>> GetImageRenditionStream(IMediaPickerImageRef mediaPickerImage, MediaPickerPersistedImage persistedImage, int renditionId)
        {
            string persistedRenditionFilePath = string.Empty;
            string fileName = string.Empty;
            Stream? imageStream = null;

            // An id with no stored rendition is treated as a ratio id, and a new rendition is cut
            // for it.
            var renditionData = persistedImage.ProviderImageInformation.Renditions.FirstOrDefault(pr => pr.RenditionId == renditionId);
            var fileExtension = Path.GetExtension(persistedImage.ProviderImageInformation.OriginalFileName).TrimStart('.');
            // With an unsupported file type even a stored rendition is not served; the new-ratio
            // path then falls back to the transformed image.
            if (renditionData.IsNotNull() && this.ImageProcessingService.ValidateFileType(fileExtension))
            {
                fileName = renditionData.FileName;
                persistedRenditionFilePath = Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, renditionData.FileName);

                try
                {
                    imageStream = File.OpenRead(persistedRenditionFilePath);
                }
                catch (Exception exception)
                {
                    // Only a missing file leads to regeneration. Any other open failure, such as a
                    // lock or denied access, is rethrown unchanged.
                    if (!File.Exists(persistedRenditionFilePath))
                    {
                        imageStream = await this.CreateNotExistedFileImageRenditionAsync(mediaPickerImage, persistedImage, renditionData);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            else
            {
                (imageStream, fileName) = await this.CreateImageRenditionForNewRatioAsync(mediaPickerImage, persistedImage, renditionId);
            }

            return new Tuple<Stream, string>(imageStream, fileName);
        }

        /// <summary>
        /// Serves a saved scaling when one matches both ids. Otherwise it scales the rendition or
        /// the cropped image and records the result.
        /// </summary>
        private async ValueTask<Tuple<Stream, string>> GetScaledImageStream(IMediaPickerImageRef mediaPickerImage, MediaPickerPersistedImage persistedImage, int scalingId, int? renditionId)
        {
            // An unknown scaling id throws before any file is opened.
            var imageScaling = await GetImageScalingAsync(scalingId);
            if (imageScaling.IsNull())
            {
                throw new Exception("Image scaling was not found: " + scalingId);
            }

            Stream? imageStream = null;
            string fullscaledImageFilePath = string.Empty;
            string scaledImageFilePath = string.Empty;

            // Both ids must match, and a null renditionId matches only scalings stored without a
            // rendition. Scaling 5 of the cropped image is a different entry from scaling 5 of
            // rendition 3.
            PersistedMediaPickerScaling? persistedScaledImage = persistedImage.ProviderImageInformation.Scalings.FirstOrDefault(item => item.ScalingId == scalingId && item.RenditionId == renditionId);
            if (persistedScaledImage.IsNotNull())
            {
                fullscaledImageFilePath = persistedScaledImage.FileName;
                imageStream = File.OpenRead(Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, persistedScaledImage.FileName));
            }
            else
            {
                Stream? streamToScale = null;

                string storageFileExtension = Path.GetExtension(persistedImage.ProviderImageInformation.OriginalFileName).TrimStart('.');
                // With a rendition, the rendition output is scaled. Otherwise the cropped
                // transformed image is scaled.
                if (renditionId.IsNotNull() && this.ImageProcessingService.ValidateFileType(storageFileExtension))
                {
                    (streamToScale, _) = await this.GetImageRenditionStream(mediaPickerImage, persistedImage, renditionId.Value);
                }
                else
                {
                    streamToScale = File.OpenRead(Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, persistedImage.ProviderImageInformation.CroppedTransformedImageFileName));
                }

                (imageStream, fullscaledImageFilePath) = await this.CreateScaledImageAndUpdateDataAsync(mediaPickerImage.CalraraImageId, streamToScale, persistedImage, imageScaling, renditionId);
                // The source is disposed once scaling has read it. The returned stream comes from
                // ResizeImage or from the saved file.
                streamToScale.Dispose();
            }

            return new Tuple<Stream, string>(imageStream, fullscaledImageFilePath);
        }

        private async ValueTask<Tuple<Stream, string>> CreateScaledImageAndUpdateDataAsync(int mediaPickerImageId, Stream imageStreamToScale, MediaPickerPersistedImage persistedImage, MediaPickerImageScaling imageScaling, int? renditionId)
        {
            Stream? scaledImageStream = null;
            string scaledImageFileName = string.Empty;

            var fileExtension = Path.GetExtension(persistedImage.ProviderImageInformation.OriginalFileName).TrimStart('.');
            // Unlike the rendition paths, an unsupported type here throws instead of falling back
            // to the stored image.
            if (!this.ImageProcessingService.ValidateFileType(fileExtension))
            {
                throw new Exception("Scaling is not supported for this file type!");
            }

            var fileNameData = await this.CacheHelper.Instance
                                         .GetOrSetDependencyCacheAsync(this.GetCreateScaledImageAndUpdateDataCacheKey(mediaPickerImageId, imageScaling.Id, renditionId), async cacheEntry =>
                                         {
                                             var (scaledImageBuffer, mimeType) = await this.ImageProcessingService.ResizeImage(imageStreamToScale,
                                                                                                                               new ScalingSettings
                                                                                                                               {
                                                                                                                                   MaxDimension = imageScaling.MaxDimension,
                                                                                                                                   FormatTypeSettings = imageScaling.FormatTypeSettings,
                                                                                                                                   CompressQuality = imageScaling.CompressQuality
                                                                                                                               });
                                             scaledImageStream = scaledImageBuffer;
                                             // The extension follows the output MIME type:
                                             // "image/png" gives png and anything else gives jpg.
                                             // For example, image 42 with scaling 5, rendition 3
                                             // and JPEG output gives
                                             // "42-rendition-3-scaling-5.jpg".
                                             scaledImageFileName = this.GetImageScalingFileName(mediaPickerImageId, imageScaling.Id,
                                                                                                this.GetImageExtensionFromMimeType(mimeType), renditionId);

                                             await this.SaveFile(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, scaledImageFileName, scaledImageBuffer.ToArray());

                                             // Scalings must be non-null here. The entry records
                                             // both ids so the lookup in GetScaledImageStream
                                             // finds the saved file on later calls.
                                             persistedImage.ProviderImageInformation.Scalings.Add(new PersistedMediaPickerScaling
                                             {
                                                 FileName = scaledImageFileName,
                                                 ScalingId = imageScaling.Id,
                                                 RenditionId = renditionId
                                             });

                                             await (MediaPickerService as IInternalMediaPickerService).UpdatePersistedImageInformationAsync(mediaPickerImageId, persistedImage.ProviderImageInformation);

                                             return scaledImageFileName;
                                         });

            // scaledImageStream is set only inside the factory, so null means the scaled file
            // already exists under the cached name.
            if (scaledImageStream == null)
            {
                scaledImageFileName = fileNameData.Value;
                scaledImageStream = File.OpenRead(Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, fileNameData.Value));
            }

            return new Tuple<Stream, string>(scaledImageStream, scaledImageFileName);
        }

        private string GetCreateScaledImageAndUpdateDataCacheKey(int mediaPickerImageId, int imageScalingId, int? renditionId)
        {
            // A null renditionId becomes an empty segment. This keeps a cropped-image scaling
            // apart from any rendition scaling with the same scaling id.
            return this.CacheHelper.CreateKey(new[] {"CreateScaledImageAndUpdateData", mediaPickerImageId.ToString(), imageScalingId.ToString(), renditionId.IsNotNull()? renditionId.Value.ToString(): string.Empty});
        }

        /// <summary>
        /// Works out which stored scalings survive an update. A reset or a new base64 drops all of
        /// them, a recrop keeps only rendition scalings, a rendition without a file name loses its
        /// scalings, and no renditions at all leaves only cropped-image scalings.
        /// </summary>
        private List<PersistedMediaPickerScaling> PopulateScalingDataWhenUpdatingImage(MediaPickerPersistedImage persistedImage,
                                                                                       bool resetTransformation, bool transformationChanged, bool reCreateCroppedImage,
                                                                                       List<PersistedMediaPickerRendition>? latestRenditionData)
        {
            // Unless a filter below replaces it, this is the persisted image's own list, so the
            // RemoveAll step edits that list in place.
            var scalingList = persistedImage.ProviderImageInformation.Scalings;
            // A null or empty list is returned as is, so a null one stays null.
            if (scalingList.IsNotNull() && scalingList.Any())
            {
                if (resetTransformation || transformationChanged)
                {
                    scalingList = new List<PersistedMediaPickerScaling>();
                }
                else
                {
                    //if cropped image needs to be recreated - remove all scalings that are done for cropped image (like cropped image with scalings)
                    if (reCreateCroppedImage)
                    {
                        // Cropped-image scalings have no RenditionId, so only rendition scalings
                        // survive a recrop.
                        scalingList = scalingList.Where(item => item.RenditionId.HasValue).ToList();
                    }

                    if (latestRenditionData.IsNotNull() && latestRenditionData.Any())
                    {
                        foreach (var rendition in latestRenditionData)
                        {
                            if (string.IsNullOrEmpty(rendition.FileName))
                            {
                                // A rendition with no file name will be regenerated, so scalings
                                // made from its old file are dropped.
                                scalingList.RemoveAll(s => s.RenditionId == rendition.RenditionId);
                            }
                        }
                    }
                    else
                    {
                        // With no renditions left, every rendition scaling is dropped and only
                        // cropped-image scalings stay.
                        scalingList = scalingList.Where(item => item.RenditionId.HasValue == false).ToList();
                    }
                }
            }

            return scalingList;
        }

        /// <summary>
        /// Writes the file at folderPath/fileName, replacing any file already there.
        /// </summary>
        private async Task SaveFile(string folderPath, string fileName, byte[] fileContent)
        {
            var storageLocation = Path.Combine(folderPath, fileName);
            var fileInfo = new FileInfo(storageLocation);

            //directory is created here in case the directory has been deleted after the app has started
            fileInfo.Directory.Create();

            await File.WriteAllBytesAsync(storageLocation, fileContent);
        }

        private string GetImageExtensionFromFormat(string imageFormat)
        {
            // "jpeg" in any case gives "jpg"; other formats pass through unchanged.
            return imageFormat.Equals("jpeg", StringComparison.OrdinalIgnoreCase) ? "jpg" : imageFormat;
        }

        private string GetImageExtensionFromMimeType(string mimeType)
        {
            return mimeType.Equals("image/png", StringComparison.OrdinalIgnoreCase) ? "png" : "jpg";
        }

        private string CreateOriginalStorageFileName(int mediaPickerImageId, string fileExtension)
        {
            // Image 42 with "png" gives "42.png". GetImageIdFromOriginalStorageFileName reads the
            // id back from this pattern.
            return $"{mediaPickerImageId}.{fileExtension}";
        }

        private string GetImageIdFromOriginalStorageFileName(string originalStorageFileName)
        {
            // Returns the text before the first dot, so "42.png" gives "42". A name without a dot
            // is returned whole.
            return originalStorageFileName.Split(".")[0];
        }

        private string GetTransformedImageStorageFileName(int mediaPickerImageId, string fileExtension)
        {
            // Image 42 with "png" gives "42-transformed.png".
            return $"{mediaPickerImageId}-transformed.{fileExtension}";
        }

        private string GetCroppedTransformedImageStorageFileName(int mediaPickerImageId, string fileExtension)
        {
            // Image 42 with "png" gives "42-cropped.png".
            return $"{mediaPickerImageId}-cropped.{fileExtension}";
        }

        private string GetImageRendionFileName(IMediaPickerImageRef mediaPickerImageId, int imageRendionId, string fileExtension)
        {
            // TrimStart makes "png" and ".png" give the same name.
            return $"{mediaPickerImageId.CalraraImageId}-rendition-{imageRendionId}.{fileExtension.TrimStart('.')}";
        }

        private string GetImageScalingFileName(int mediaPickerImageId, int scalingId, string fileExtension, int? imageRendionId)
        {
            return imageRendionId.IsNull() ? $"{mediaPickerImageId}-scaling-{scalingId}.{fileExtension.TrimStart('.')}" : $"{mediaPickerImageId}-rendition-{imageRendionId}-scaling-{scalingId}.{fileExtension.TrimStart('.')}";
        }

        private async ValueTask<MediaPickerRollupImageRatio?> GetRollupImageRatioAsync(int ratioId)
        {
            var ratio = (await this.MediaPickerService.GetAllImageRatiosAsync()).FirstOrDefault(r => r.Id == ratioId);
            // The runtime type must match exactly, so a ratio of any other type, a subclass
            // included, counts as not found.
            return typeof(MediaPickerRollupImageRatio) == ratio?.GetType() ? (ratio as MediaPickerRollupImageRatio) : null;
        }

        private async ValueTask<MediaPickerImageScaling?> GetImageScalingAsync(int imageScalingId)
        {
            var scalings = await this.MediaPickerService.GetAllImageScalingsAsync();
            return scalings.FirstOrDefault(s => s.Id == imageScalingId);
        }

        private bool ValidateFileType(string fileType)
        {
            var allowedFileTypes = new string[] { "jpeg", "jpg", "png", "bmp", "gif", "svg", "ico" };
            // This is a case-insensitive match on an extension without its dot, and it decides
            // which uploads are accepted. ImageProcessingService.ValidateFileType separately
            // decides which of them get crops, renditions and scalings; an accepted type that
            // fails that check is served as stored.
            return Array.Find(allowedFileTypes, t => t.ToLower() == fileType.ToLower()) != null;
        }

        public ValueTask<MediaPickerImage> AddNewImageAsync<TProviderContext>(MediaPickerBase64Image originalImage, TProviderContext providerContext)
            where TProviderContext : MediaPickerStorageProviderContext, new()
        {
            // The transformed image carries the original base64 and no transformations. As a
            // result no transformed or cropped file is written, and all three file names point at
            // the original.
            return this.AddNewImageAsync(originalImage, providerContext, new MediaPickerTransformedBase64Image(originalImage.Base64, originalImage.FileName, originalImage.AltText, new List<MediaPickerTransformation>(), originalImage.Caption));
        }

        public async ValueTask<MediaPickerImage> AddNewImageAsync<TProviderContext>(MediaPickerBase64Image originalImage, TProviderContext providerContext,
            MediaPickerTransformedBase64Image transformedImage = null, List<MediaPickerRenditionData> renditionData = null)
            where TProviderContext : MediaPickerStorageProviderContext, new()
        {
            var fileExtension = Path.GetExtension(originalImage.FileName).TrimStart('.');

            if (!this.ValidateFileType(fileExtension))
            {
                throw new Exception("This file type is not supported!");
            }

            // An unknown context id throws here, before any record or file is stored.
            IMediaPickerStorageContextProvider? contextProvider = this.AllRegisteredStorageContextProviders.FirstOrDefault(x => x.StorageProviderContextId == providerContext.StorageProviderContextId);
            if (contextProvider.IsNull())
            {
                throw new ArgumentException($"Can't add image for provider context with {nameof(providerContext.StorageProviderContextId)} value {providerContext.StorageProviderContextId}, no such provider has been configured in calrara service {this.CalraraServices.Current.Id}");
            }

            //Validate contect object matches poviders context type, should be possible to cast this to correct type
            MediaPickerStorageProviderContext contextObject = contextProvider.CastToCorrectContextType(providerContext);

            //now that context provider and writepermission has been validated before anything has been persisted
            if (!await contextProvider.ProviderInstance.CheckUserWritePermissionAsync(contextObject))
            {
                throw new Exception("You do not have permission to add new image");
            }

            var (metaData, physicalStorageFolderPath) = await contextProvider.ProviderInstance.GetPersistantStorageInformationAsync(contextObject);

            // Renditions are stored without a file name; EnsureRenditionsAsync later creates their
            // files and fills in the names.
            List<PersistedMediaPickerRendition> persitedReundtions = new List<PersistedMediaPickerRendition>();
            if (renditionData.IsNotNull())
            {
                foreach (var item in renditionData)
                {
                    persitedReundtions.Add(new PersistedMediaPickerRendition
                    {
                        RenditionId = item.RenditionId,
                        PositionLeft = item.PositionLeft,
                        PositionTop = item.PositionTop,
                        Width = item.Width,
                        Height = item.Height,
                    });
                }
            }

            MediaPickerPersistedImageInformation persistedImageInformation = new MediaPickerPersistedImageInformation
            {
                PhysicalStorageFolderPath = physicalStorageFolderPath,
                FileExtension = fileExtension,
                Transformations = transformedImage?.Transformations?.ToList(),
                Renditions = persitedReundtions,
                ImageAlternateText = transformedImage.IsNotNull() && transformedImage.AltText.IsNotNull() ? transformedImage.AltText : originalImage?.AltText,
                ImageFileName = originalImage.FileName,
                ImageCaption = transformedImage.IsNotNull() && transformedImage.Caption.IsNotNull() ? transformedImage.Caption : originalImage?.Caption,
                StorageProviderContextId = providerContext.StorageProviderContextId
            };

            // The record is added before any file is written because its CalraraImageId names
            // every file. For example, id 42 with "png" gives "42.png".
            var calraraImageInformation = await (MediaPickerService as IInternalMediaPickerService)
                                            .AddPersistedImageInformationAsync(this.CalraraServices.Current.Id, persistedImageInformation, metaData);

            //now that storage information has been added, lets store the actual images
            var fileToStorageReference = this.CreateOriginalStorageFileName(calraraImageInformation.CalraraImageId, fileExtension);
            await this.SaveFile(physicalStorageFolderPath, fileToStorageReference, Convert.FromBase64String(originalImage.Base64));

            // All three names start at the original file. The transformed and crop steps below
            // replace them only when they write a file.
            persistedImageInformation.OriginalFileName = fileToStorageReference;
            persistedImageInformation.TransformedImageFileName = fileToStorageReference;
            persistedImageInformation.CroppedTransformedImageFileName = fileToStorageReference;

            //Only if transformations have been added, we'll create new image in storage, otherwise just map to the existing once.
            if (transformedImage.IsNotNull())
            {
                //if base64 is not null is means it's different than originala file, otherwise it can be just defferent type.
                if (transformedImage.Base64.IsNotNull() && transformedImage.Base64 != originalImage.Base64)
                {
                    //transformed image file extension may be different.
                    var tranformedFileToStorageRef = this.GetTransformedImageStorageFileName(calraraImageInformation.CalraraImageId, fileExtension);
                    await this.SaveFile(physicalStorageFolderPath, tranformedFileToStorageRef, Convert.FromBase64String(transformedImage.Base64));
                    persistedImageInformation.TransformedImageFileName = tranformedFileToStorageRef.IsNotNull() ? tranformedFileToStorageRef : fileToStorageReference;
                    persistedImageInformation.CroppedTransformedImageFileName = persistedImageInformation.TransformedImageFileName;
                }

                //create cropped image file if needed
                if (transformedImage.Transformations.IsNotNull() && this.ImageProcessingService.ValidateFileType(fileExtension))
                {
                    var cropTransformation = transformedImage.Transformations.FirstOrDefault(td => td.Type == MediaPickerTransformationTypes.Crop) as MediaPickerCropTransformation;
                    // A crop with zero or negative width or height writes no file, leaving the
                    // cropped name equal to the transformed one.
                    if (cropTransformation.IsNotNull() && cropTransformation.Width > 0 && cropTransformation.Height > 0)
                    {
                        var sourceTranformedFilePath = Path.Combine(physicalStorageFolderPath, persistedImageInformation.TransformedImageFileName);
                        var croppedFileToStorageRef = this.GetCroppedTransformedImageStorageFileName(calraraImageInformation.CalraraImageId, fileExtension);
                        await this.ImageProcessingService.CropAndSaveImageFileAsync(sourceTranformedFilePath, Path.Combine(physicalStorageFolderPath, croppedFileToStorageRef),
                                                                                    new CropArea
                                                                                    {
                                                                                        PositionLeft = cropTransformation.PositionLeft,
                                                                                        PositionTop = cropTransformation.PositionTop,
                                                                                        Width = cropTransformation.Width,
                                                                                        Height = cropTransformation.Height
                                                                                    });

                        persistedImageInformation.CroppedTransformedImageFileName = croppedFileToStorageRef;
                    }
                }
            }

            //Finally update persisted imageinformation containing a reference to orginal file and transformed image, with file reference names.
            await (MediaPickerService as IInternalMediaPickerService).UpdatePersistedImageInformationAsync(calraraImageInformation.CalraraImageId, persistedImageInformation);
            return calraraImageInformation;
        }

        public async ValueTask<MediaPickerImage> UpdateImageAsync(IMediaPickerImageRef mediaPickerImage, MediaPickerTransformedBase64Image transformedImage,
            List<MediaPickerRenditionData> renditionData)
        {
            var persistedImage = await this.MediaPickerService.GetPersistedImageAsync(mediaPickerImage.CalraraImageId);

            if (persistedImage.IsNull())
            {
                throw new Exception("Media picker image was not found");
            }

            //If no data is to be updated this method can just return
            if (transformedImage.IsNull() || (transformedImage.IsNotNull() && transformedImage.Base64.IsNull() && transformedImage.Transformations.IsNull() && renditionData.IsNull()))
            {
                return new MediaPickerImage(mediaPickerImage.CalraraImageId,
                                            mediaPickerImage.CalraraServiceId,
                                            persistedImage.ProviderImageInformation.ImageFileName,
                                            persistedImage.ProviderImageInformation.ImageAlternateText,
                                            persistedImage.ProviderImageInformation.ImageCaption);
            }

            bool hasPermission = false;
            // The action returns !hasPermission, so when every provider is tried the loop stops at
            // the first one that grants update permission. With a stored context id only that
            // provider is asked.
            await this.ContextProviderActionExecuterAsync(persistedImage.ProviderImageInformation.StorageProviderContextId, async (providerInstance) =>
            {
                hasPermission = await providerInstance.CheckUserUpdatePermissionAsync(persistedImage);
                return !hasPermission;
            });

            if (!hasPermission)
            {
                throw new Exception("You do not have permission to update this image");
            }

            // Reset means the stored transformations include a non-crop type and the new list has
            // none. For example, a stored {non-crop, Crop} with a new {Crop} gives true, a new
            // empty list gives true, and a null new list gives false.
            bool resetTransformation = persistedImage.ProviderImageInformation.Transformations.IsNotNull() && persistedImage.ProviderImageInformation.Transformations.Any(td => td.Type != MediaPickerTransformationTypes.Crop)
                    && transformedImage.Transformations.IsNotNull() && !transformedImage.Transformations.Any(td => td.Type != MediaPickerTransformationTypes.Crop);
            // A new base64 means a new transformed file, which invalidates every crop, rendition
            // and scaling made from the old one.
            bool cropBase64Image = transformedImage.Base64.IsNotNull();

            var persitedReundtions = new List<PersistedMediaPickerRendition>();
            // With no rendition data the stored renditions are kept. When the image changes, those
            // same objects get an empty file name, which marks them for regeneration.
            if (renditionData == null)
            {
                if (persistedImage.ProviderImageInformation.Renditions.IsNotNull() && persistedImage.ProviderImageInformation.Renditions.Any())
                {
                    persitedReundtions = persistedImage.ProviderImageInformation.Renditions;
                    if (resetTransformation || cropBase64Image)
                    {
                        persitedReundtions.ForEach(existedRenditionData =>
                        {
                            existedRenditionData.FileName = string.Empty;
                        });
                    }
                }
            }
            else if (renditionData.Any())
            {
                // Reached only for a non-empty list. An empty one leaves persitedReundtions empty,
                // which drops every rendition.
                foreach (MediaPickerRenditionData item in renditionData)
                {
                    PersistedMediaPickerRendition? persistedRendition = null;
                    if (!(resetTransformation || cropBase64Image) && persistedImage.ProviderImageInformation.Renditions.IsNotNull())
                    {
                        var existedRenditionData = persistedImage.ProviderImageInformation.Renditions.FirstOrDefault(pr => pr.RenditionId == item.RenditionId);
                        // A stored rendition, with its file name, is reused only when its crop
                        // area is identical and the image itself is unchanged. Otherwise a new
                        // entry without a file name is stored.
                        if (existedRenditionData != null
                            && existedRenditionData.PositionLeft == item.PositionLeft
                            && existedRenditionData.PositionTop == item.PositionTop && existedRenditionData.Width == item.Width && existedRenditionData.Height == item.Height)
                        {
                            persistedRendition = existedRenditionData;
                        }
                    }

                    if (persistedRendition == null)
                    {
                        persistedRendition = new PersistedMediaPickerRendition
                        {
                            RenditionId = item.RenditionId,
                            PositionLeft = item.PositionLeft,
                            PositionTop = item.PositionTop,
                            Width = item.Width,
                            Height = item.Height,
                        };
                    }

                    persitedReundtions.Add(persistedRendition);
                }
            }

            bool recreateCroppedImage = false;
            MediaPickerCropTransformation? transformation = null;
            if (transformedImage.Transformations.IsNotNull())
            {
                var cropTransformation = transformedImage.Transformations.FirstOrDefault(td => td.Type == MediaPickerTransformationTypes.Crop) as MediaPickerCropTransformation;
                //some times component returns only earlier stored transformation as persisted, like "Reset", but no "Crop"
                if (cropTransformation.IsNotNull())
                {
                    //only if the base64 image has been changed or the image has been reset, the cropped image needs to be recreated
                    if (cropBase64Image || resetTransformation)
                    {
                        transformation = cropTransformation;
                    }
                    else
                    {
                        //a missing earlier crop counts as a default one, so a default crop needs no cropping, otherwise need to comepare position and height/width values
                        var lastTransformation = persistedImage.ProviderImageInformation?.Transformations.FirstOrDefault(td => td.Type == MediaPickerTransformationTypes.Crop) as MediaPickerCropTransformation ?? new MediaPickerCropTransformation();
                        // Any differing field produces a new cropped file; equal values keep the
                        // stored one.
                        if (cropTransformation.Width != lastTransformation.Width || cropTransformation.Height != lastTransformation.Height
                            || cropTransformation.PositionTop != lastTransformation.PositionTop || cropTransformation.PositionLeft != lastTransformation.PositionLeft)
                        {
                            transformation = cropTransformation;
                        }
                    }

                }
                else
                {
                    //if for some case Base64 has been left empty, but there is no Crop transformation object...just get one from original
                    recreateCroppedImage = true;
                }
            }

            // Any of these means the cropped file is rebuilt, so its name is cleared below and its
            // scalings are dropped.
            bool recropTransformedImage = recreateCroppedImage || cropBase64Image || transformation.IsNotNull();

            var scalingResult = this.PopulateScalingDataWhenUpdatingImage(persistedImage, resetTransformation, cropBase64Image, recropTransformedImage, persitedReundtions);

            MediaPickerPersistedImageInformation persitedImageInformation = new MediaPickerPersistedImageInformation
            {
                ImageFileName = persistedImage.ProviderImageInformation.ImageFileName,
                OriginalFileName = persistedImage.ProviderImageInformation.OriginalFileName,
                FileExtension = persistedImage.ProviderImageInformation.FileExtension,
                PhysicalStorageFolderPath = persistedImage.ProviderImageInformation.PhysicalStorageFolderPath,

                //transformed image name will be file name based if there is transformation data is sent from component, otherwise use existed one, resetted images are same.
                TransformedImageFileName = resetTransformation ? persistedImage.ProviderImageInformation.OriginalFileName : !cropBase64Image ? persistedImage.ProviderImageInformation.TransformedImageFileName : string.Empty,

                //if you recreate cropped image then need to set to string.empty, so it's off intitialized later in this method.
                CroppedTransformedImageFileName = recropTransformedImage ? string.Empty : persistedImage.ProviderImageInformation.CroppedTransformedImageFileName,

                //transformations may be updated too, if transformations are missing from transfromedImage data, then it should be untouched.
                Transformations = transformedImage.Transformations.IsNotNull() ? transformedImage.Transformations.ToList() : persistedImage.ProviderImageInformation.Transformations,
                Renditions = persitedReundtions,
                Scalings = scalingResult,
                ImageAlternateText = transformedImage.Transformations.IsNotNull() && transformedImage.AltText != null ? transformedImage.AltText : persistedImage.ProviderImageInformation.ImageAlternateText,
                StorageProviderContextId = persistedImage.ProviderImageInformation.StorageProviderContextId,
                ImageCaption = transformedImage.Transformations.IsNotNull() && transformedImage.Caption != null ? transformedImage.Caption : persistedImage.ProviderImageInformation.ImageCaption
            };

            //try to find the storage provider context id based on the file reference, allows backwards compatibility with existing images that have been persisted before context provider has r been introduced.
            if (persitedImageInformation.StorageProviderContextId.IsNull())
            {
                persitedImageInformation.StorageProviderContextId = await this.TryGetStorageProviderContextIdFromOriginAsync(persitedImageInformation.OriginalFileName);
            }

            // Even on update the record is written through AddPersistedImageInformationAsync. The
            // id it returns, not mediaPickerImage.CalraraImageId, names every file written below
            // and is what this method returns.
            var calraraImageInformation = await ((MediaPickerService as IInternalMediaPickerService)
                                            .AddPersistedImageInformationAsync(this.CalraraServices.Current.Id, persitedImageInformation,
                                                                               persistedImage.Metadata));

            try
            {
                var fileExtension = persistedImage.ProviderImageInformation.FileExtension;

                if (cropBase64Image)
                {
                    var tranformedFileToStorage = this.GetTransformedImageStorageFileName(calraraImageInformation.CalraraImageId, fileExtension);
                    await this.SaveFile(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, tranformedFileToStorage, Convert.FromBase64String(transformedImage.Base64));
                    persitedImageInformation.TransformedImageFileName = tranformedFileToStorage;
                }

                //transformed image is needed no matter what
                if (transformation.IsNotNull() && this.ImageProcessingService.ValidateFileType(fileExtension))
                {
                    // The crop is cut from the transformed file, which already holds the new
                    // base64 at this point when one was sent.
                    string sourceFilePath = Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath,
                                                         persitedImageInformation.TransformedImageFileName.IsNotNull() ? persitedImageInformation.TransformedImageFileName : persitedImageInformation.OriginalFileName);
                    var tranformedFileToStorage = this.GetCroppedTransformedImageStorageFileName(calraraImageInformation.CalraraImageId, fileExtension);
                    await this.ImageProcessingService.CropAndSaveImageFileAsync(sourceFilePath, Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath,
                                                                                                             tranformedFileToStorage),
                                                                                new CropArea
                                                                                {
                                                                                    PositionLeft = transformation.PositionLeft,
                                                                                    PositionTop = transformation.PositionTop,
                                                                                    Width = transformation.Width,
                                                                                    Height = transformation.Height
                                                                                });
                    persitedImageInformation.CroppedTransformedImageFileName = tranformedFileToStorage;
                }
                else if (cropBase64Image || recreateCroppedImage)
                {
                    // With no crop to apply, the cropped name follows the transformed one.
                    persitedImageInformation.CroppedTransformedImageFileName = persitedImageInformation.TransformedImageFileName;
                }
            }
            catch (Exception)
            {
                // Before rethrowing, the record is updated with the file names set up to the
                // failing step.
                await (MediaPickerService as IInternalMediaPickerService).UpdatePersistedImageInformationAsync(calraraImageInformation.CalraraImageId, persitedImageInformation);
                throw;
            }

            await (MediaPickerService as IInternalMediaPickerService).UpdatePersistedImageInformationAsync(calraraImageInformation.CalraraImageId, persitedImageInformation);
            return calraraImageInformation;
        }

        /// <summary>
        /// Trys to fetch the storageprovider context id of the image, based on a origin file name. This usecase is only needed for backwards compability for images that hve been persisted before storage provider context was introduced.
        /// Try to find storage context id by filename data, which is using the original id.
        /// </summary>
        private async ValueTask<Guid?> TryGetStorageProviderContextIdFromOriginAsync(string originalFileName)
        {
            // For example, "42.png" gives 42 and the context id of image 42 is used. A name whose
            // part before the first dot is not an integer gives null.
            var imageId = this.GetImageIdFromOriginalStorageFileName(originalFileName);
            if (int.TryParse(imageId, out int id))
            {
                var image = await this.MediaPickerService.GetPersistedImageAsync(id);
                return image.ProviderImageInformation.StorageProviderContextId;
            }

            return null;
        }

        /// <summary>
        /// Executes storage context provider action for all registered providers if storageProviderContextId is null,
        /// othewise for only context provider object that matches provided ID.
        /// Provided action is expected to return boolean value, where true means to continue to next provider, and false means to ignore remaining once.
        /// If ImageStorageContextProvider exception is thrown, this means that provider has failed the inner action to trace it and throw as a storage exception.
        /// </summary>
        private async Task ContextProviderActionExecuterAsync(Guid? storageProviderContextId, Func<IMediaPickerStorageProvider, ValueTask<bool>> mediaPickerStorageProviderAction)
        {
            //If storageProviderContextId is not provided, iterate over all registered providers, since image routes endpoint provides only CalraraImageId data.
            if (storageProviderContextId.IsNotNull())
            {
                // With a context id only the matching provider runs. Its exception is wrapped and
                // rethrown, and its return value is ignored.
                var contextProvider = this.AllRegisteredStorageContextProviders.FirstOrDefault(x => x.StorageProviderContextId == storageProviderContextId)?.ProviderInstance;
                if (contextProvider.IsNull())
                {
                    throw new ArgumentException($"Can't handle operation for {nameof(IMediaPickerStorageContextProvider.StorageProviderContextId)} value {storageProviderContextId.ToString()}, no such provider has been registered in calrara service {this.CalraraServices.Current.Id}");
                }

                try
                {
                    await mediaPickerStorageProviderAction(contextProvider);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Exception calling {nameof(IMediaPickerStorageProvider)}", ex);
                }
            }
            else
            {
                // Without a context id an empty registry is an error, since no provider could
                // answer.
                if (this.AllRegisteredStorageContextProviders.Count == 0)
                {
                    throw new Exception($"No {nameof(IMediaPickerStorageProvider)} have been registered in calrara service {this.CalraraServices.Current.Id}");
                }

                foreach (var contextProvider in this.AllRegisteredStorageContextProviders)
                {
                    // cont starts true, so a provider that throws is passed over and the next one
                    // is asked. If every provider throws or refuses, the caller's hasPermission
                    // stays false.
                    var cont = true;
                    try
                    {
                        cont = await mediaPickerStorageProviderAction(contextProvider.ProviderInstance);
                    }
                    catch (Exception ex)
                    {
                        //Just silence the error
                    }

                    //Allows active provider to tell wheter to stop calling other providers or not
                    if (!cont)
                    {
                        break;
                    }
                }
            }
        }

        public async ValueTask<(Stream ImageStream, string FileName)> GetImageAsync(IMediaPickerImageRef mediaPickerImage, int? renditionId, int? scalingId)
        {
            var persistedImage = await this.MediaPickerService.GetPersistedImageAsync(mediaPickerImage.CalraraImageId);
            if (persistedImage.IsNull())
            {
                throw new Exception("Media picker image was not found");
            }

            var imageStream = (Stream?)null;
            bool hasPermission = false;
            await this.ContextProviderActionExecuterAsync(persistedImage.ProviderImageInformation.StorageProviderContextId, async (providerInstance) =>
            {
                hasPermission = await providerInstance.CheckUserReadPermissionAsync(persistedImage);
                return !hasPermission;
            });

            if (!hasPermission)
            {
                throw new Exception("You do not have permission to view this image");
            }

            var storageFileExtension = persistedImage.ProviderImageInformation.FileExtension;
            // With neither a rendition nor a scaling, or for a type ImageProcessingService cannot
            // process, the cropped transformed image is served as stored.
            if ((renditionId.IsNull() && scalingId.IsNull()) || !this.ImageProcessingService.ValidateFileType(storageFileExtension))
            {
                imageStream = File.OpenRead(Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, persistedImage.ProviderImageInformation.CroppedTransformedImageFileName));
            }
            else
            {
                var fileName = string.Empty;
                // A scaling id takes precedence, and the rendition id then selects which rendition
                // is scaled.
                if (scalingId.IsNull())
                {
                    (imageStream, fileName) = await this.GetImageRenditionStream(mediaPickerImage, persistedImage, renditionId.Value);
                }
                else
                {
                    (imageStream, fileName) = await this.GetScaledImageStream(mediaPickerImage, persistedImage, scalingId.Value, renditionId);
                }

                // The second tuple item carries only the extension without its dot, e.g. "jpg" for
                // "42-scaling-5.jpg". This matches the FileExtension returned on the direct path.
                storageFileExtension = Path.GetExtension(fileName).TrimStart('.');
            }

            if (imageStream != null)
            {
                // The stream is rewound so callers read from the first byte, whichever path
                // produced it.
                imageStream.Position = 0;
            }

            return new(imageStream, storageFileExtension);
        }

        public async ValueTask<(Stream ImageStream, string FileName)> GetOriginalImageAsync(IMediaPickerImageRef mediaPickerImage)
        {
            var persistedImage = await this.MediaPickerService.GetPersistedImageAsync(mediaPickerImage.CalraraImageId);
            if (persistedImage.IsNull())
            {
                throw new Exception("Media picker image was not found");
            }

            bool hasPermission = false;
            await this.ContextProviderActionExecuterAsync(persistedImage.ProviderImageInformation.StorageProviderContextId, async (providerInstance) =>
            {
                hasPermission = await providerInstance.CheckUserReadPermissionAsync(persistedImage);
                return !hasPermission;
            });

            if (!hasPermission)
            {
                throw new Exception("You do not have permission to view this image");
            }

            var orginalImageStream = File.OpenRead(Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, persistedImage.ProviderImageInformation.OriginalFileName));
            return new(orginalImageStream, persistedImage.ProviderImageInformation.FileExtension);
        }

        /// <summary>
        /// Creates the file of every stored rendition whose FileName is null and records the
        /// result. An unsupported type throws here, while the private overload can skip that check.
        /// </summary>
        public async ValueTask EnsureRenditionsAsync(IMediaPickerImageRef mediaPickerImage)
        {
            var persistedImage = await this.MediaPickerService.GetPersistedImageAsync(mediaPickerImage.CalraraImageId);

            if (persistedImage.IsNull())
            {
                throw new Exception("Media picker image was not found");
            }

            string sourceFilePath = Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, persistedImage.ProviderImageInformation.TransformedImageFileName);
            var fileExtension = Path.GetExtension(sourceFilePath).TrimStart('.');

            if (!this.ImageProcessingService.ValidateFileType(fileExtension))
            {
                throw new Exception("Cropping is not supported for this file type!");
            }

            if (persistedImage.ProviderImageInformation.Renditions.IsNotNull())
            {
                var needToUpdateImageObject = false;
                foreach (var rendition in persistedImage.ProviderImageInformation.Renditions)
                {
                    if (rendition.FileName.IsNull())
                    {
                        needToUpdateImageObject = true;
                        rendition.FileName = this.GetImageRendionFileName(mediaPickerImage, rendition.RenditionId, fileExtension);
                        var targetFilePath = Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, rendition.FileName);

                        MemoryStream? imageRenditionMemoryStream = null;
                        // A non-positive width or height means no crop area was chosen. The area
                        // is derived from the roll-up ratio and written back into the rendition.
                        if (rendition.Width <= 0 || rendition.Height <= 0)
                        {
                            var ratio = await this.GetRollupImageRatioAsync(rendition.RenditionId);
                            if (ratio.IsNotNull())
                            {
                                CropArea newCropArea;

                                (imageRenditionMemoryStream, newCropArea) = await this.ImageProcessingService.CropImageByRatioAsync(sourceFilePath, ratio.X, ratio.Y);

                                imageRenditionMemoryStream = await this.ScaleImageRenditionIfNeeded(imageRenditionMemoryStream);

                                rendition.Width = newCropArea.Width;
                                rendition.Height = newCropArea.Height;
                                rendition.PositionLeft = newCropArea.PositionLeft;
                                rendition.PositionTop = newCropArea.PositionTop;
                            }
                            else
                            {
                                // A rendition with neither a usable area nor a matching roll-up
                                // ratio throws before the record is updated.
                                throw new Exception("Can not create the image rendition by ratio " + rendition.RenditionId);
                            }
                        }
                        else
                        {
                            var imageRenditionStream = await this.ImageProcessingService.CropImageAsync(sourceFilePath, new CropArea
                            {
                                PositionLeft = rendition.PositionLeft,
                                PositionTop = rendition.PositionTop,
                                Width = rendition.Width,
                                Height = rendition.Height
                            });

                            imageRenditionMemoryStream = await this.ScaleImageRenditionIfNeeded(imageRenditionStream);
                        }

                        await this.SaveFile(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, rendition.FileName, imageRenditionMemoryStream.ToArray());
                    }
                }

                // The record is written once, after all files, and only if some rendition got a
                // new file name.
                if (needToUpdateImageObject)
                {
                    await (MediaPickerService as IInternalMediaPickerService).UpdatePersistedImageInformationAsync(mediaPickerImage.CalraraImageId, persistedImage.ProviderImageInformation);
                }
            }
        }

        /// <summary>
        /// Ensures that all renditions of the image are created on the disk, the transformed image is used as the cropping source.
        /// </summary>
        private async ValueTask EnsureRenditionsAsync(IMediaPickerImageRef mediaPickerImage, bool skipCroppingIfNotSupported = false)
        {
            var persistedImage = await this.MediaPickerService.GetPersistedImageAsync(mediaPickerImage.CalraraImageId);

            if (persistedImage.IsNull())
            {
                throw new Exception("Media picker image was not found");
            }

            string sourceFilePath = Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, persistedImage.ProviderImageInformation.TransformedImageFileName);
            var fileExtension = Path.GetExtension(sourceFilePath).TrimStart('.');

            // With skipCroppingIfNotSupported true, an unsupported type returns without touching
            // renditions instead of throwing.
            if (!skipCroppingIfNotSupported && !this.ImageProcessingService.ValidateFileType(fileExtension))
            {
                throw new Exception("Cropping is not supported for this file type!");
            }

            if (persistedImage.ProviderImageInformation.Renditions.IsNotNull() && this.ImageProcessingService.ValidateFileType(fileExtension))
            {
                var needToUpdateImageObject = false;
                foreach (var rendition in persistedImage.ProviderImageInformation.Renditions)
                {
                    if (rendition.FileName.IsNull())
                    {
                        //rendition data has been changed from crop sessions by generating a cropped image, which is used to create a set of different renditions.
                        needToUpdateImageObject = true;
                        rendition.FileName = this.GetImageRendionFileName(mediaPickerImage, rendition.RenditionId, fileExtension);
                        var targetFilePath = Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, rendition.FileName);

                        MemoryStream? imageRenditionMemoryStream = null;
                        if (rendition.Width <= 0 || rendition.Height <= 0)
                        {
                            var ratio = await this.GetRollupImageRatioAsync(rendition.RenditionId);
                            if (ratio.IsNotNull())
                            {
                                CropArea newCropArea;

                                (imageRenditionMemoryStream, newCropArea) = await this.ImageProcessingService.CropImageByRatioAsync(sourceFilePath, ratio.X, ratio.Y);

                                imageRenditionMemoryStream = await this.ScaleImageRenditionIfNeeded(imageRenditionMemoryStream);

                                rendition.Width = newCropArea.Width;
                                rendition.Height = newCropArea.Height;
                                rendition.PositionLeft = newCropArea.PositionLeft;
                                rendition.PositionTop = newCropArea.PositionTop;
                            }
                            else
                            {
                                throw new Exception("Can not create the image rendition by ratio " + rendition.RenditionId);
                            }
                        }
                        else
                        {
                            var imageRenditionStream = await this.ImageProcessingService.CropImageAsync(sourceFilePath, new CropArea
                            {
                                PositionLeft = rendition.PositionLeft,
                                PositionTop = rendition.PositionTop,
                                Width = rendition.Width,
                                Height = rendition.Height
                            });

                            imageRenditionMemoryStream = await this.ScaleImageRenditionIfNeeded(imageRenditionStream);

                        }

                        await this.SaveFile(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, rendition.FileName, imageRenditionMemoryStream.ToArray());
                    }
                }

                if (needToUpdateImageObject)
                {
                    await (MediaPickerService as IInternalMediaPickerService).UpdatePersistedImageInformationAsync(mediaPickerImage.CalraraImageId, persistedImage.ProviderImageInformation);
                }
            }
        }

        /// <summary>
        /// Creates a copy of the provided Calrara Image, returns the copied image model to be persisted based on target provider context.
        /// </summary>
        public async ValueTask<MediaPickerImage> CopyImageAsync<TTargetProviderContext>(IMediaPickerImageRef sourceMediaPickerImage, TTargetProviderContext targetProviderContext)
            where TTargetProviderContext : MediaPickerStorageProviderContext, new()
        {
            MediaPickerImage? newMediaPickerImage = null;

            var persistedImage = await this.MediaPickerService.GetPersistedImageAsync(sourceMediaPickerImage.CalraraImageId);
            if (persistedImage.IsNull())
            {
                throw new Exception("Media picker image was not found");
            }

            bool hasPermission = false;
            await this.ContextProviderActionExecuterAsync(persistedImage.ProviderImageInformation.StorageProviderContextId, async (providerInstance) =>
            {
                hasPermission = await providerInstance.CheckUserReadPermissionAsync(persistedImage);
                return !hasPermission;
            });

            if (!hasPermission)
            {
                throw new Exception("You do not have permission to read this image");
            }


            var originalfilePath = Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, persistedImage.ProviderImageInformation.OriginalFileName);
            string transformPath = Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, persistedImage.ProviderImageInformation.TransformedImageFileName);

            // Without the original file nothing is copied and null is returned.
            if (File.Exists(originalfilePath))
            {
                var orginalImageData = Convert.ToBase64String(await File.ReadAllBytesAsync(originalfilePath));
                var orginalImageFileName = persistedImage.ProviderImageInformation.ImageFileName.IsNotNull() ? persistedImage.ProviderImageInformation.ImageFileName : persistedImage.ProviderImageInformation.OriginalFileName;
                var originalImage = new MediaPickerBase64Image(orginalImageData, orginalImageFileName, persistedImage.ProviderImageInformation.ImageAlternateText, persistedImage.ProviderImageInformation.ImageCaption);

                MediaPickerTransformedBase64Image transformedImage = null;
                if (File.Exists(transformPath))
                {
                    var tranformedImageData = Convert.ToBase64String(await File.ReadAllBytesAsync(transformPath));
                    // The name keeps the user-facing base name with the transformed file's
                    // extension. For example, "photo.jpeg" and "42-transformed.png" give
                    // "photo.png".
                    transformedImage = new MediaPickerTransformedBase64Image(tranformedImageData,
                                                                             Path.GetFileNameWithoutExtension(persistedImage.ProviderImageInformation.ImageFileName) + "." +
                                                                             Path.GetExtension(transformPath).TrimStart('.'),
                                                                             persistedImage.ProviderImageInformation.ImageAlternateText, persistedImage.ProviderImageInformation.Transformations,
                                                                             persistedImage.ProviderImageInformation.ImageCaption);
                }

                // Crop areas are copied but file names are not, so the copy's renditions start
                // without files.
                var renditions = persistedImage.ProviderImageInformation.Renditions.Select(item => new MediaPickerRenditionData
                {
                    RenditionId = item.RenditionId,
                    PositionLeft = item.PositionLeft,
                    PositionTop = item.PositionTop,
                    Width = item.Width,
                    Height = item.Height,
                }).ToList();
                // The copy is added through the media picker service under the target provider
                // context.
                newMediaPickerImage = await this.MediaPickerService.AddNewImageAsync(originalImage, targetProviderContext, transformedImage, renditions);

                //for untouched images, renditions are created here, but for most updated, previous renditions needs to be updated as well.
                //Atleast one upload and crop needs to be done for rendition file creation logic.
                await this.EnsureRenditionsAsync(newMediaPickerImage, true);
            }

            return newMediaPickerImage;
        }

        public async ValueTask<MediaPickerImage> RemoveImageAsync(IMediaPickerImageRef imageToRemove)
        {
            var persistedImage = await this.MediaPickerService.GetPersistedImageAsync(imageToRemove.CalraraImageId);
            if (persistedImage.IsNull())
            {
                throw new Exception("Media picker image was not found");
            }

            bool hasPermission = false;
            await this.ContextProviderActionExecuterAsync(persistedImage.ProviderImageInformation.StorageProviderContextId, async (providerInstance) =>
            {
                hasPermission = await providerInstance.CheckUserUpdatePermissionAsync(persistedImage);
                return !hasPermission;
            });

            if (!hasPermission)
            {
                throw new Exception("You do not have permission to remove this image");
            }

            File.Delete(Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, persistedImage.ProviderImageInformation.OriginalFileName));
            // Transformed and cropped names can equal the original or each other; these checks
            // delete each distinct name once.
            if (persistedImage.ProviderImageInformation.TransformedImageFileName != persistedImage.ProviderImageInformation.OriginalFileName)
            {
                File.Delete(Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, persistedImage.ProviderImageInformation.TransformedImageFileName));
            }

            if (persistedImage.ProviderImageInformation.CroppedTransformedImageFileName != persistedImage.ProviderImageInformation.TransformedImageFileName)
            {
                File.Delete(Path.Combine(persistedImage.ProviderImageInformation.PhysicalStorageFolderPath, persistedImage.ProviderImageInformation.CroppedTransformedImageFileName));
            }

            // Read before removal so the returned image still describes the record being removed.
            var mediaPickerImageToRemove = await this.MediaPickerService.GetImageAsync(imageToRemove.CalraraImageId);
            await (MediaPickerService as IInternalMediaPickerService).RemovePersistedImageAsync(imageToRemove.CalraraImageId);
            return mediaPickerImageToRemove;
        }
    }
}
