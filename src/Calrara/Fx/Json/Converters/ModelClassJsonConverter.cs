using Newtonsoft.Json;
using System;

namespace Calrara.Fx.Json.Converters
{
    /// <summary>
    /// Reads JSON given for an interface into the model class named on the interface's attribute (an
    /// open generic class takes the interface's type arguments); writes as usual.
    /// </summary>
    public class ModelClassJsonConverter : JsonConverter
    {
        private Type ModelClass { get; }

        public ModelClassJsonConverter(Type modelClass)
        {
            ModelClass = modelClass;
        }

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            // The classes implementing the interface find its attribute too: they are read as they are.
            var type = !objectType.IsInterface ? objectType
                : ModelClass.IsGenericTypeDefinition ? ModelClass.MakeGenericType(objectType.GetGenericArguments()) : ModelClass;
            var value = Activator.CreateInstance(type);
            serializer.Populate(reader, value);
            return value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
