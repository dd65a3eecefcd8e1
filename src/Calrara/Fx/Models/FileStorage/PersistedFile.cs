using System;

namespace Calrara.Fx.Models.FileStorage
{
    /// <summary>
    /// The record of a stored file: its reference, the storage folder its content is kept in, and its metadata.
    /// </summary>
    public class PersistedFile<TFileMetadataType> : IPersistedFile<TFileMetadataType> where TFileMetadataType : FileMetadata
    {
        public string FileId { get; set; }

        public Guid MetadataTypeId { get; set; }

        public Guid CalraraServiceId { get; set; }

        public string StorageFolderPath { get; set; }

        public TFileMetadataType Metadata { get; set; }
    }
}
