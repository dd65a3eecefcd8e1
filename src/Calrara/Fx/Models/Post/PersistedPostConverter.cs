/*
 * Builds the PersistedPost that matches the requested type's generic argument, then lets the
 * serializer fill its properties from the JSON. A JSON null gives null, and writing uses the
 * serializer's default output.
 */
using System;
using Newtonsoft.Json;

namespace Calrara.Fx.Models.Post
{
    /// <summary>
    /// Reads <see cref="IPersistedPost{TPostType}" /> (and its implementations) as
    /// <see cref="PersistedPost{TPostType}" />; writing is left to the default serializer.
    /// </summary>
    internal class PersistedPostConverter : JsonConverter
    {
        public override bool CanWrite => false;

        /// <summary>
        /// No type check is made here; the attribute on IPersistedPost decides where this converter
        /// is used.
        /// </summary>
        public override bool CanConvert(Type objectType) => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            // IPersistedPost<MyPost> and PersistedPost<MyPost> both yield MyPost, so either
            // becomes PersistedPost<MyPost>.
            var post = Activator.CreateInstance(typeof(PersistedPost<>).MakeGenericType(objectType.GetGenericArguments()));
            serializer.Populate(reader, post);
            return post;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
