using System.Threading.Tasks;
using Calrara.Fx.Models.MediaPicker;

namespace Calrara.Fx.MediaPicker.StorageProvider
{
    /// <summary>
    /// Decides permissions and storage location for media picker images of one provider context.
    /// </summary>
    public interface IMediaPickerStorageProvider
    {
        /// <summary>
        /// True when the current user may add images in the context.
        /// </summary>
        ValueTask<bool> CheckUserWritePermissionAsync(MediaPickerStorageProviderContext providerContext);

        /// <summary>
        /// Gets the metadata to store with a new image and the folder to store its files in.
        /// </summary>
        ValueTask<(object Metadata, string PhysicalStorageFolderPath)> GetPersistantStorageInformationAsync(MediaPickerStorageProviderContext providerContext);

        /// <summary>
        /// True when the current user may update or remove the image.
        /// </summary>
        ValueTask<bool> CheckUserUpdatePermissionAsync(MediaPickerPersistedImage persistedImage);

        /// <summary>
        /// True when the current user may read the image.
        /// </summary>
        ValueTask<bool> CheckUserReadPermissionAsync(MediaPickerPersistedImage persistedImage);
    }
}
