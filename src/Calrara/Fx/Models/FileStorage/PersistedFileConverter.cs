using System;
using Newtonsoft.Json;

namespace Calrara.Fx.Models.FileStorage
{
    /// <summary>
    /// Reads an IPersistedFile&lt;T&gt; into a PersistedFile&lt;T&gt;; named on the interface, so it
    /// applies under any serializer settings, JsonConvert's defaults included. Writing is left to Newtonsoft.
    /// </summary>
    public class PersistedFileConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var type = objectType.IsInterface ? typeof(PersistedFile<>).MakeGenericType(objectType.GetGenericArguments()) : objectType;
            var file = Activator.CreateInstance(type);
            serializer.Populate(reader, file);
            return file;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
