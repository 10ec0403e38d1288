using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrivaTec.MisaRia.Common.Data;
using System;

namespace BrivaTec.MisaRia.Common.Utilities
{
    /// <summary>
    /// Converter for ITask interface.
    /// </summary>
    public class ITaskConverter : JsonConverter
    {
        /// <summary>
        /// If the type can be converted by this converter.
        /// </summary>
        /// <param name="objectType">Type to evaluate.</param>
        /// <returns>True if can be converted.</returns>
        public override bool CanConvert(Type objectType)
        {
            // Only the interface itself matches. The concrete task classes created below are
            // deserialized normally, without re-entering this converter.
            return objectType == typeof(ITask);
        }

        /// <summary>
        /// Deserializes the custom objects.
        /// Based on the type of task, this method will choose
        /// which class that must be used to deserialize the object.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The object is buffered whole because "Type" may come after other properties.
            JObject jObject = JObject.Load(reader);

            // Names must match case exactly. Numeric strings also parse, even when no member has
            // that number.
            if (!Enum.TryParse(jObject["Type"].Value<string>(), out TaskType taskType))
            {
                throw new InvalidOperationException("Unknown TaskType");
            }

            switch (taskType)
            {
                case TaskType.OpenResource:
                {
                    // The outer serializer is passed on so its converters apply to nested values.
                    return jObject.ToObject<OpenResourceTask>(serializer);
                }

                case TaskType.UpdateForest:
                {
                    return jObject.ToObject<UpdateForestTask>(serializer);
                }

                case TaskType.Mark:
                {
                    return jObject.ToObject<MarkTask>(serializer);
                }

                case TaskType.AddArea:
                {
                    return jObject.ToObject<AddAreaTask>(serializer);
                }

                case TaskType.AddEquipment:
                {
                    return jObject.ToObject<AddEquipmentTask>(serializer);
                }

                case TaskType.Plant:
                {
                    return jObject.ToObject<PlantTask>(serializer);
                }

                default:
                    // This catches numeric values that parsed but are not one of the six handled
                    // members.
                    throw new InvalidOperationException("Unknown TaskType");
            }
        }

        /// <summary>
        /// Serializes ITask interface.
        /// This function is not implemented and should not be used.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Not used.
        }
    }
}
