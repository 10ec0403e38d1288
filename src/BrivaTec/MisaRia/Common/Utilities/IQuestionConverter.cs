using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrivaTec.MisaRia.Common.Data;
using System;

namespace BrivaTec.MisaRia.Common.Utilities
{
    /// <summary>
    /// Converter for IQuestion interface.
    /// </summary>
    public class IQuestionConverter : JsonConverter
    {
        /// <summary>
        /// If the type can be converted by this converter.
        /// </summary>
        /// <param name="objectType">Type to evaluate.</param>
        /// <returns>True if can be converted.</returns>
        public override bool CanConvert(Type objectType)
        {
            // Exact match on the interface, so deserializing the concrete question classes below
            // does not loop back here.
            return objectType == typeof(IQuestion);
        }

        /// <summary>
        /// Deserializes the custom objects.
        /// Based on the type of question, this method will choose
        /// which class that must be used to deserialize the object.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The full object is buffered so "Type" can be read before choosing a class.
            JObject jObject = JObject.Load(reader);

            // Parsing is case-sensitive. A numeric string with no matching member passes here and
            // ends in default.
            if (!Enum.TryParse(jObject["Type"].Value<string>(), out QuestionType questionType))
            {
                throw new InvalidOperationException("Unknown QuestionType");
            }

            switch (questionType)
            {
                case QuestionType.MultiAnswer:
                {
                    // The same serializer is reused so nested enums and vectors keep their
                    // converters.
                    return jObject.ToObject<MultiAnswerQuestion>(serializer);
                }

                case QuestionType.Numerical:
                {
                    return jObject.ToObject<NumericalQuestion>(serializer);
                }

                case QuestionType.Free:
                {
                    return jObject.ToObject<FreeQuestion>(serializer);
                }

                default:
                    // This is reached by numeric "Type" values that are not members.
                    throw new InvalidOperationException("Unknown QuestionType");
            }
        }

        /// <summary>
        /// Serializes IQuestion interface.
        /// This function is not implemented and should not be used.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Not used.
        }
    }
}
