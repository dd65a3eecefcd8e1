using System;

namespace Calrara.Fx.Models.VersionedData
{
    /// <summary>
    /// Identifies a versioned data item by its id.
    /// </summary>
    public class VersionedDataIdentifier : IVersionedDataIdentifier
    {
        public Guid Id { get; set; }
    }
}
