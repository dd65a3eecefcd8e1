using System;

namespace Calrara.Fx.Models.VersionedData
{
    /// <summary>
    /// Reference to one version.
    /// </summary>
    public interface IVersionReference
    {
        /// <summary>
        /// Id of the version.
        /// </summary>
        int VersionId { get; }

        /// <summary>
        /// Id of the owning Calrara service.
        /// </summary>
        Guid CalraraServiceId { get; }

        /// <summary>
        /// Id of the data type.
        /// </summary>
        Guid DataTypeId { get; }
    }
}
