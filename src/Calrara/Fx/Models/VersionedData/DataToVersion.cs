using System;

namespace Calrara.Fx.Models.VersionedData
{
    /// <summary>
    /// Base of versioned data types; each derived type states its type id and owning service.
    /// </summary>
    public class DataToVersion
    {
        /// <summary>
        /// Id of the data type.
        /// </summary>
        public Guid DataTypeId { get; set; }

        /// <summary>
        /// Id of the owning Calrara service.
        /// </summary>
        public Guid CalraraServiceId { get; set; }
    }
}
