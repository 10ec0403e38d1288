using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using BrivaTec.MisaRia.Common.Data;

namespace BrivaTec.MisaRia.Common.Utilities
{
    /// <summary>
    /// Converter for IActivity interface.
    /// </summary>
    public class IActivityConverter : JsonConverter
    {
        /// <summary>
        /// If the type can be converted by this converter.
        /// </summary>
        /// <param name="objectType">Type to evaluate.</param>
        /// <returns>True if can be converted.</returns>
        public override bool CanConvert(Type objectType)
        {
            // Matches the interface only. The ToObject calls on concrete classes below therefore
            // do not come back into this converter.
            return objectType == typeof(IActivity);
        }

        /// <summary>
        /// Deserializes the custom objects.
        /// Based on the type of activity, this method will choose
        /// which class that must be used to deserialize the object.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The whole object is loaded first so "Type" can be read wherever it sits among the
            // properties.
            JObject jObject = JObject.Load(reader);

            // Enum.TryParse is case-sensitive and also accepts numeric strings. A number that
            // names no member still parses, then falls to default.
            if (!Enum.TryParse(jObject["Type"].Value<string>(), out ActivityType activityType))
            {
                throw new InvalidOperationException("Unknown ActivityType");
            }

            switch (activityType)
            {
                case ActivityType.Information:
                {
                    // Passing the serializer keeps its converters active for nested members.
                    return jObject.ToObject<InformationActivity>(serializer);
                }

                case ActivityType.Questionnaire:
                {
                    return jObject.ToObject<QuestionnaireActivity>(serializer);
                }

                case ActivityType.Instruction:
                {
                    return jObject.ToObject<InstructionActivity>(serializer);
                }

                case ActivityType.Event:
                {
                    return jObject.ToObject<EventActivity>(serializer);
                }

                default:
                    throw new InvalidOperationException("Unknown ActivityType");
            }
        }

        /// <summary>
        /// Serializes IActivity interface.
        /// This function is not implemented and should not be used.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Not used.
        }
    }
}
