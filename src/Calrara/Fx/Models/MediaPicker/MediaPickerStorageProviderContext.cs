using Newtonsoft.Json;
using System;

namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// Base of the contexts images are stored in; each derived type states its ids.
    /// </summary>
    public abstract class MediaPickerStorageProviderContext
    {
        /// <summary>
        /// Id of the Calrara service that owns the context.
        /// </summary>
        [JsonProperty]
        public abstract Guid CalraraServiceId { get; protected set; }

        /// <summary>
        /// Id of the storage provider context.
        /// </summary>
        [JsonProperty]
        public abstract Guid StorageProviderContextId { get; protected set; }
    }
}
