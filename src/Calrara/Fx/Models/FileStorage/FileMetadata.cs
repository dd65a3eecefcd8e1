using System;

namespace Calrara.Fx.Models.FileStorage
{
    /// <summary>
    /// Base of file metadata types; each derived type states the service that owns it.
    /// </summary>
    public class FileMetadata
    {
        /// <summary>
        /// Id of the Calrara service that owns this metadata type.
        /// </summary>
        public Guid CalraraServiceId { get; set; }

        /// <summary>
        /// Name of the stored file.
        /// </summary>
        public string FileName { get; set; }
    }
}
