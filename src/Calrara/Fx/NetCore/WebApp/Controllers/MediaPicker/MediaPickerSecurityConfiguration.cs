/*
 * Decides whether a media picker image request may be served without authentication. It keeps only
 * image routes, rejects the copy, remove and ensurerenditions actions and unparseable ids, then
 * loads the persisted image. Anonymous access is granted only when a registered storage context
 * provider matches the image's storage context and its options allow anonymous readers.
 */
using Microsoft.Extensions.DependencyInjection;
using Calrara.Fx.NetCore.WebApp.MediaPicker;
using Calrara.Fx.NetCore.WebApp.Services;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.Controllers.MediaPicker
{
    /// <summary>Configures security for controllers in Calrara.Fx media picker storage API.</summary>
    public class MediaPickerSecurityConfiguration
    {
        /// <summary> Configure which media picker images are allowed as anonymous given.</summary>
        /// <param name="context">Calrara request context.</param>
        /// <param name="serviceProvider">Service provider.</param>
        /// <returns>True if request should be handled as anonymous, otherwise false.</returns>
        public static async ValueTask<bool> AllowAnonymousConfiguration(ICalraraRequestContext context, IServiceProvider serviceProvider)
        {
            if (!context.Path.Contains("api/mediapicker/image/") && !context.Path.Contains("api/mediapicker/image/original/"))
            {
                return false;
            }

            // The longer original prefix is stripped first so its shorter prefix doesn't leave
            // "original/" behind; "/api/mediapicker/image/42/copy" becomes ["42", "copy"].
            var pathSegments = context.Path.Replace("/api/mediapicker/image/original/", String.Empty).Replace("/api/mediapicker/image/", String.Empty).Split("/");
            var mediaImageIdStr = pathSegments.First();
            var mediaImageId = -1;

            // A friendly-url second segment such as "photo.jpg" passes this check; only action
            // names are rejected.
            if (pathSegments.Length > 1 && new[] { "copy", "remove", "ensurerenditions" }.Contains(pathSegments[1], StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }

            if (int.TryParse(mediaImageIdStr, out int id))
            {
                mediaImageId = id;
            }

            // An id that fails to parse stays -1 and is denied.
            if (mediaImageId == -1)
            {
                return false;
            }

            var persistedImage = await serviceProvider.GetRequiredService<Calrara.Fx.MediaPicker.IMediaPickerService>().GetPersistedImageAsync(mediaImageId);
            if (!persistedImage.ProviderImageInformation.StorageProviderContextId.HasValue)
            {
                return false;
            }

            var allMediaPickerStorageContextProviders = serviceProvider.GetServices<IMediaPickerStorageContextProvider>().ToList();
            // SingleOrDefault throws if two registered providers share the same context id.
            var mediaPickerStorageContextProvider = allMediaPickerStorageContextProviders.SingleOrDefault(p => p.StorageProviderContextId == persistedImage.ProviderImageInformation.StorageProviderContextId.Value);
            return mediaPickerStorageContextProvider != null && mediaPickerStorageContextProvider.ProviderOptions.AllowAnonymousReader;
        }
    }
}
