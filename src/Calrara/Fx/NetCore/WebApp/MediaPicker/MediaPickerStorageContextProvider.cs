namespace Calrara.Fx.NetCore.WebApp.MediaPicker
{
    using System;
    using Calrara.Fx.MediaPicker.StorageProvider;
    using Calrara.Fx.Models.MediaPicker;
    using Newtonsoft.Json;

    /// <summary>
    /// Holds logic for resolving storage context.
    /// </summary>
    /// <typeparam name="TProviderContext">The implementation of media picker storage provider context.</typeparam>
    internal class MediaPickerStorageContextProvider<TProviderContext> : IMediaPickerStorageContextProvider where TProviderContext : MediaPickerStorageProviderContext, new()
    {
        /// <summary>
        /// Gets <inheritdoc/>
        /// </summary>
        public IMediaPickerStorageProvider ProviderInstance => this.ImpResolveFunc.Invoke();

        /// <summary>
        /// Gets a resolve func wrapper.
        /// </summary>
        private IMediaPickerStorageProviderServiceResolverFunc ImpResolveFunc { get; }

        /// <summary>
        /// Gets <inheritdoc/>.
        /// </summary>
        public Guid StorageProviderContextId { get; }

        /// <summary>
        /// Gets <inheritdoc/>.
        /// </summary>
        public MediaPickerProviderOptions ProviderOptions { get; }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="resolver">A resolve func wrapper.</param>
        /// <param name="providerOptions">Provider's options.</param>
        public MediaPickerStorageContextProvider(IMediaPickerStorageProviderServiceResolverFunc resolver, MediaPickerProviderOptions providerOptions)
        {
            // The provider is resolved on every read of ProviderInstance, not cached here.
            this.ImpResolveFunc = resolver;
            // A throwaway instance is created only to read the context id that the concrete
            // context type defines, so each closed generic type carries one fixed id.
            this.StorageProviderContextId = new TProviderContext().StorageProviderContextId;
            this.ProviderOptions = providerOptions;
        }

        /// <inheritdoc/>
        public MediaPickerStorageProviderContext CastToCorrectContextType(MediaPickerStorageProviderContext currentType)
        {
            // Round-tripping through JSON turns a base-typed context into the concrete type;
            // properties the base instance lacks get the concrete type's defaults, and a null
            // input yields null.
            return JsonConvert.DeserializeObject<TProviderContext>(JsonConvert.SerializeObject(currentType));
        }
    }
}
