/*
 * Stores a Unity Quaternion as a compact JSON array [x, y, z, w] for Newtonsoft.Json. CanConvert
 * accepts only the Quaternion type. ReadJson loads the whole array and rejects any other length.
 * WriteJson writes the four components on a single line, whatever formatting the writer uses.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BrivaTec.MisaRia.Common.Utilities
{
    /// <summary>
    /// Converter for Quaternion.
    /// </summary>
    public class QuaternionConverter : JsonConverter
    {
        /// <summary>
        /// If the type can be converted by this converter.
        /// </summary>
        /// <param name="objectType">Type to evaluate.</param>
        /// <returns>True if can be converted.</returns>
        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof(Quaternion);
        }

        /// <summary>
        /// Deserializes the custom objects.
        /// </summary>
        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonArray = JArray.Load(reader);
            // A wrong count, for example a three-element array [0, 90, 0], throws instead of
            // building a partial rotation.
            if (jsonArray.Count != 4)
            {
                throw new JsonSerializationException("Array of length 4 expected.");
            }

            float x = jsonArray[0].ToObject<float>();
            float y = jsonArray[1].ToObject<float>();
            float z = jsonArray[2].ToObject<float>();
            float w = jsonArray[3].ToObject<float>();

            // Components are passed through unchanged, so [0, 0, 0, 2] yields a quaternion with w
            // = 2, which is not normalized.
            return new Quaternion(x, y, z, w);
        }

        /// <summary>
        /// Serializes Quanternion.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Formatting formatting = writer.Formatting;
            // Turning formatting off keeps the array on one line even inside indented output; the
            // saved setting is restored after writing.
            writer.Formatting = Formatting.None;

            var quaternionValue = (Quaternion)value;
            var jsonArray = new JArray();
            // The order x, y, z, w matches the indexes ReadJson reads, so a written value reads
            // back as the same components.
            jsonArray.Add(quaternionValue.x);
            jsonArray.Add(quaternionValue.y);
            jsonArray.Add(quaternionValue.z);
            jsonArray.Add(quaternionValue.w);
            jsonArray.WriteTo(writer);

            writer.Formatting = formatting;
        }
    }
}
