using System;
using Newtonsoft.Json;

namespace Calrara.Fx.Models.VersionedData
{
    /// <summary>
    /// Identifies one version by version id, service id and data type id.
    /// </summary>
    public class VersionReference : IVersionReference
    {
        /// <summary>
        /// Creates an empty reference.
        /// </summary>
        public VersionReference()
        {
        }

        /// <summary>
        /// Creates a reference.
        /// </summary>
        public VersionReference(int versionId, Guid calraraServiceId, Guid dataTypeId)
        {
            this.VersionId = versionId;
            this.CalraraServiceId = calraraServiceId;
            this.DataTypeId = dataTypeId;
        }

        /// <summary>
        /// Id of the version.
        /// </summary>
        [JsonProperty]
        public int VersionId { get; private set; }

        /// <summary>
        /// Id of the owning Calrara service.
        /// </summary>
        [JsonProperty]
        public Guid CalraraServiceId { get; private set; }

        /// <summary>
        /// Id of the data type.
        /// </summary>
        [JsonProperty]
        public Guid DataTypeId { get; private set; }
    }
}
