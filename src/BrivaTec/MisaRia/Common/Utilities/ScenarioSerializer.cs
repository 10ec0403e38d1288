using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using BrivaTec.MisaRia.Common.Data;

namespace BrivaTec.MisaRia.Common.Utilities
{
    /// <summary>
    /// Contains helpers and methods to serialize and deserialize scenario files.
    /// </summary>
    public static class ScenarioSerializer
    {
        /// <summary>
        /// Serializer settings.
        /// </summary>
        private static JsonSerializerSettings _jsonSerializerSettings;
        
        /// <summary>
        /// If the serializer is fully configured.
        /// </summary>
        private static bool _initialized;
        
        /// <summary>
        /// Applies the constructor pattern to the serializer settings.
        /// </summary>
        private static void ConfigureSerializer()
        {
            // Settings are built once on first use and shared by every later call.
            if (_initialized)
            {
                return;
            }

            _jsonSerializerSettings = new JsonSerializerSettings();

            // Enums are written as names, which matches what the interface converters parse back
            // from "Type".
            _jsonSerializerSettings.Converters.Add(new StringEnumConverter());
            // Vector2 values become two-number arrays. IActivity, IQuestion and ITask members are
            // chosen by their "Type" field when read.
            _jsonSerializerSettings.Converters.Add(new Vector2Converter());
            _jsonSerializerSettings.Converters.Add(new IActivityConverter());
            _jsonSerializerSettings.Converters.Add(new IQuestionConverter());
            _jsonSerializerSettings.Converters.Add(new ITaskConverter());
            
            // Output is indented, but vector arrays still stay on one line.
            _jsonSerializerSettings.Formatting = Formatting.Indented;

            _initialized = true;
        }

        /// <summary>
        /// Deserializes a scenario from a string.
        /// </summary>
        /// <param name="fileContent">File content.</param>
        /// <returns>Deserialized scenario if success, else null.</returns>
        public static Scenario Deserialize(string fileContent)
        {
            ConfigureSerializer();

            try
            {
                return JsonConvert.DeserializeObject<Scenario>(fileContent, _jsonSerializerSettings);
            }
            catch
            {
                // Any failure, including an unknown "Type", malformed JSON or a wrong array
                // length, is logged and turned into null, so callers must check for null.
                Debug.LogWarning("A scenario cannot be deserialized.");
                return null;
            }
        }

        /// <summary>
        /// Serializes a scenario.
        /// </summary>
        /// <param name="scenario">Scenario to serialize.</param>
        /// <returns>Serialized scenario as a string.</returns>
        public static string Serialize(Scenario scenario)
        {
            ConfigureSerializer();

            return JsonConvert.SerializeObject(scenario, _jsonSerializerSettings);
        }
    }
}
