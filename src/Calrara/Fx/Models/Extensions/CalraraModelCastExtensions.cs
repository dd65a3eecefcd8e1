using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Calrara.Fx.Models.Extensions
{
    /// <summary>
    /// Converts models between types through their JSON form.
    /// </summary>
    public static class CalraraModelCastExtensions
    {
        /// <summary>
        /// Serializes the source and deserializes the JSON as <typeparamref name="TTo"/>. Returns
        /// default(TTo) when the source is null, or when its JSON is an object that carries none of
        /// TTo's properties (with a non-null value), so callers can test the result for null.
        /// </summary>
        public static TTo CastTo<TFrom, TTo>(this TFrom source)
        {
            if (source == null)
            {
                return default;
            }

            var serializer = JsonSerializer.CreateDefault();
            serializer.NullValueHandling = NullValueHandling.Ignore;

            var token = JToken.FromObject(source, serializer);
            if (token.Type == JTokenType.Null)
            {
                return default;
            }

            if (token is JObject jsonObject && serializer.ContractResolver.ResolveContract(typeof(TTo)) is JsonObjectContract targetContract)
            {
                var presentNames = jsonObject.Properties()
                    .Where(property => property.Value.Type != JTokenType.Null)
                    .Select(property => property.Name)
                    .ToList();

                var carriesTargetData = targetContract.Properties
                    .Where(property => !property.Ignored && property.PropertyName != null)
                    .Any(property => presentNames.Contains(property.PropertyName, StringComparer.OrdinalIgnoreCase));

                if (!carriesTargetData)
                {
                    return default;
                }
            }

            return token.ToObject<TTo>(serializer);
        }
    }
}
