using System;
using Newtonsoft.Json;

namespace Calrara.Fx.Models.FileStorage
{
    /// <summary>
    /// Identifies a stored file.
    /// </summary>
    public class FileReference
    {
        /// <summary>
        /// Creates an empty reference.
        /// </summary>
        public FileReference()
        {
        }

        /// <summary>
        /// Creates a reference to a file.
        /// </summary>
        public FileReference(string fileId, Guid metadataTypeId, Guid calraraServiceId)
        {
            this.FileId = fileId;
            this.MetadataTypeId = metadataTypeId;
            this.CalraraServiceId = calraraServiceId;
        }

        /// <summary>
        /// Id of the file.
        /// </summary>
        [JsonProperty]
        public string FileId { get; private set; }

        /// <summary>
        /// Id of the metadata type.
        /// </summary>
        [JsonProperty]
        public Guid MetadataTypeId { get; private set; }

        /// <summary>
        /// Id of the owning Calrara service.
        /// </summary>
        [JsonProperty]
        public Guid CalraraServiceId { get; private set; }
    }
}
