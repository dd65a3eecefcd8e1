using System;
using Calrara.Fx.MediaPicker.StorageProvider;
using Calrara.Fx.Models.MediaPicker;

namespace Calrara.Fx.NetCore.WebApp.MediaPicker
{
  /// <summary>
  /// Factory that resolves the IMediaPickerStorageProvider instance from DI when it is requested.
  /// </summary>
  delegate IMediaPickerStorageProvider IMediaPickerStorageProviderServiceResolverFunc();

  /// <summary>
  /// Providess a implemntation help wrapper needed to retun the correct instance to IMediaPickerStorageProvider in DI
  /// </summary>
  interface IMediaPickerStorageContextProvider
  {
    /// <summary>
    /// The Storage provider instance
    /// </summary>
    IMediaPickerStorageProvider ProviderInstance { get; }

    /// <summary>
    /// The context id
    /// </summary>
    Guid StorageProviderContextId { get; }

    /// <summary>
    /// Provider options
    /// </summary>
    MediaPickerProviderOptions ProviderOptions { get; }

    /// <summary>
    /// Cast this context type
    /// </summary>
    /// <param name="currentType"></param>
    MediaPickerStorageProviderContext CastToCorrectContextType(MediaPickerStorageProviderContext currentType);
  }
}
