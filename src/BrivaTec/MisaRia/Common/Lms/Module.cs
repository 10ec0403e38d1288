/*
 * Module record from JSON: id, name and skill list, with Skills null when the skills key is
 * missing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrivaTec.MisaRia.Common.Lms
{
    public struct Module
    {
        [JsonProperty("id")] public int Id;

        [JsonProperty("name")] public string Name;

        [JsonProperty("skills")] public List<Skill> Skills;
    }
}
