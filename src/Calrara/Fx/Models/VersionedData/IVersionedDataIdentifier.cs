using System;
using Calrara.Fx.Json.Converters;
using Newtonsoft.Json;

namespace Calrara.Fx.Models.VersionedData
{
    /// <summary>
    /// Identifies a versioned data item.
    /// </summary>
    [JsonConverter(typeof(ModelClassJsonConverter), typeof(VersionedDataIdentifier))]
    public interface IVersionedDataIdentifier
    {
        /// <summary>
        /// Id of the item, shared by all its versions.
        /// </summary>
        Guid Id { get; }
    }
}
