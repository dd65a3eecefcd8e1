using System;

namespace Calrara.Fx.Models.VersionedData
{
    /// <summary>
    /// Information about one version.
    /// </summary>
    public interface IVersionInformation : IVersionReference, IVersionedDataIdentifier
    {
        /// <summary>
        /// The identity that has this version checked out; null once it is checked in.
        /// </summary>
        string CheckedOutBy { get; }

        /// <summary>
        /// True once the version is published.
        /// </summary>
        bool Published { get; }

        /// <summary>
        /// The identity that last wrote the data.
        /// </summary>
        string ModifiedBy { get; }

        /// <summary>
        /// When the data was last written.
        /// </summary>
        DateTimeOffset ModifiedAt { get; }
    }
}
