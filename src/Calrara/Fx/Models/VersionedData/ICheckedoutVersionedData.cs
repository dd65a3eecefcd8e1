using Calrara.Fx.Json.Converters;
using Newtonsoft.Json;

namespace Calrara.Fx.Models.VersionedData
{
    /// <summary>
    /// A version that is checked out for editing.
    /// </summary>
    [JsonConverter(typeof(ModelClassJsonConverter), typeof(VersionedData<>))]
    public interface ICheckedoutVersionedData<TVersionedDataType> : IVersionedData<TVersionedDataType>
    {
    }
}
