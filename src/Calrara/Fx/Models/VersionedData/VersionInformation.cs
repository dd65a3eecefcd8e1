/*
 * Settable implementation of IVersionInformation and the base that VersionedData<> extends with
 * Data. Id is shared by all versions of an item, and VersionId tells those versions apart.
 */
using System;

namespace Calrara.Fx.Models.VersionedData
{
    /// <summary>
    /// Information about one version.
    /// </summary>
    public class VersionInformation : IVersionInformation
    {
        public Guid Id { get; set; }
        public int VersionId { get; set; }
        public Guid CalraraServiceId { get; set; }
        public Guid DataTypeId { get; set; }
        public string CheckedOutBy { get; set; }
        public bool Published { get; set; }
        public string ModifiedBy { get; set; }
        public DateTimeOffset ModifiedAt { get; set; }
    }
}
