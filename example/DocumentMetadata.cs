using System.Runtime.InteropServices;
using Calrara.Fx.Models.FileStorage;

namespace Calrara.Fx.Example
{
    /// <summary>
    /// The example's file metadata type; its GUID is the metadata type id of its files.
    /// </summary>
    [Guid("c4b1e8d2-7a3f-4e59-9b06-5d8e2f1a7c34")]
    public class DocumentMetadata : FileMetadata
    {
        public DocumentMetadata()
        {
            CalraraServiceId = Program.ServiceId;
        }

        /// <summary>
        /// The storage folder a new file goes to ("documents" when empty).
        /// </summary>
        public string Folder { get; set; }
    }
}
