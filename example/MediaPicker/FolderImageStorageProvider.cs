using Calrara.Fx.Contexts;
using Calrara.Fx.MediaPicker.StorageProvider;
using Calrara.Fx.Models.MediaPicker;
using Newtonsoft.Json.Linq;

namespace Calrara.Fx.Example.MediaPicker
{
    /// <summary>
    /// The example's media picker storage: files in images/{context id} under the content root.
    /// Signed-in users add images, the user who added an image updates or removes it, and every
    /// request that passed sign-in (anonymous ones only where the context allows) reads.
    /// </summary>
    public class FolderImageStorageProvider : IMediaPickerStorageProvider
    {
        private IWebHostEnvironment Environment { get; }
        private ICalraraContext CalraraContext { get; }

        public FolderImageStorageProvider(IWebHostEnvironment environment, ICalraraContext calraraContext)
        {
            Environment = environment;
            CalraraContext = calraraContext;
        }

        private bool IsSignedIn => CalraraContext.Identity.IsNotNull() && CalraraContext.Identity != SharedConstants.Security.AnonymousUserName;

        public ValueTask<bool> CheckUserWritePermissionAsync(MediaPickerStorageProviderContext providerContext)
        {
            return ValueTask.FromResult(IsSignedIn);
        }

        public ValueTask<(object Metadata, string PhysicalStorageFolderPath)> GetPersistantStorageInformationAsync(MediaPickerStorageProviderContext providerContext)
        {
            var folder = Path.Combine(Environment.ContentRootPath, "images", providerContext.StorageProviderContextId.ToString());
            return ValueTask.FromResult<(object, string)>((new JObject { ["Owner"] = CalraraContext.Identity }, folder));
        }

        public ValueTask<bool> CheckUserUpdatePermissionAsync(MediaPickerPersistedImage persistedImage)
        {
            return ValueTask.FromResult(IsSignedIn && JToken.FromObject(persistedImage.Metadata).Value<string>("Owner") == CalraraContext.Identity);
        }

        public ValueTask<bool> CheckUserReadPermissionAsync(MediaPickerPersistedImage persistedImage)
        {
            return ValueTask.FromResult(true);
        }
    }
}
