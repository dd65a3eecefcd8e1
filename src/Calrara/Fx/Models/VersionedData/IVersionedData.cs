using Calrara.Fx.Json.Converters;
using Newtonsoft.Json;

namespace Calrara.Fx.Models.VersionedData
{
    /// <summary>
    /// One version of versioned data.
    /// </summary>
    [JsonConverter(typeof(ModelClassJsonConverter), typeof(VersionedData<>))]
    public interface IVersionedData<TVersionedDataType> : IVersionInformation
    {
        /// <summary>
        /// The data of this version.
        /// </summary>
        TVersionedDataType Data { get; }
    }
}
