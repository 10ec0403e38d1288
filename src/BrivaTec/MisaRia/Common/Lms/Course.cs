/*
 * Course record read from JSON; Modules maps the reference_modules key and stays null when that
 * key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrivaTec.MisaRia.Common.Lms
{
    public struct Course
    {
        [JsonProperty("id")] public int Id;

        [JsonProperty("name")] public string Name;

        [JsonProperty("level")] public int Level;

        [JsonProperty("reference_modules")] public List<Module> Modules;
    }
}
