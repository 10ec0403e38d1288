using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace BrivaTec.MisaRia.Common.Utilities
{
    /// <summary>
    /// Converter for Vector2.
    /// </summary>
    public class Vector2Converter : JsonConverter
    {
        /// <summary>
        /// If the type can be converted by this converter.
        /// </summary>
        /// <param name="objectType">Type to evaluate.</param>
        /// <returns>True if can be converted.</returns>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Vector2);
        }

        /// <summary>
        /// Deserializes the custom objects.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Reads a bare [x, y] array, not an object, and the length must be exactly 2.
            var jsonArray = JArray.Load(reader);
            if (jsonArray.Count != 2)
            {
                throw new JsonSerializationException("Array of length 2 expected.");
            }

            float x = jsonArray[0].ToObject<float>();
            // Extra type checks are left to ToObject, which throws on non-numeric entries.
            float y = jsonArray[1].ToObject<float>();

            return new Vector2(x, y);
        }

        /// <summary>
        /// Serializes Vector2.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Formatting formatting = writer.Formatting;
            // Keeps the pair on one line, as in [1.5, 2.5], inside indented scenario output. The
            // previous formatting is restored afterwards.
            writer.Formatting = Formatting.None;

            var vectorValue = (Vector2)value;
            var jsonArray = new JArray();
            jsonArray.Add(vectorValue.x);
            jsonArray.Add(vectorValue.y);
            jsonArray.WriteTo(writer);

            writer.Formatting = formatting;
        }
    }
}
