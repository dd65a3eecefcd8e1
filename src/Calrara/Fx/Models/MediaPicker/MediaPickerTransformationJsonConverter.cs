/*
 * Reads a stored transformation back as the class its Type field names: a crop becomes
 * MediaPickerCropTransformation with its rectangle, and any other value, or no Type at all, gives
 * the base class. Writing stays with Newtonsoft's default output.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Calrara.Fx.Models.MediaPicker
{
    /// <summary>
    /// Reads a transformation as the class of its Type (a crop as MediaPickerCropTransformation).
    /// </summary>
    public class MediaPickerTransformationJsonConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return typeof(MediaPickerTransformation).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            // The whole object is loaded first, because Type must be read before the class can be
            // picked, and the original reader is used up by then.
            var json = JObject.Load(reader);
            // Matched case-insensitively, so "type" and "Type" both work; a missing property
            // leaves type null.
            var type = json.GetValue(nameof(MediaPickerTransformation.Type), StringComparison.OrdinalIgnoreCase)?.ToObject<MediaPickerTransformationTypes>();
            var transformation = type == MediaPickerTransformationTypes.Crop ? new MediaPickerCropTransformation() : new MediaPickerTransformation();
            // A new reader over the loaded object fills every property the chosen class has,
            // including the crop rectangle.
            serializer.Populate(json.CreateReader(), transformation);
            return transformation;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
