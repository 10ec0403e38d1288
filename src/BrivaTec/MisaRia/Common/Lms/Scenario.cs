/*
 * Scenario record from JSON, carrying its skills and its attached files as lists of Skill and
 * FileInformation.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System;

namespace BrivaTec.MisaRia.Common.Lms
{
    public struct Scenario
    {
        [JsonProperty("id")] public int Id;

        [JsonProperty("name")] public string Name;

        [JsonProperty("description")] public string Description;

        [JsonProperty("skills")] public List<Skill> Skills;

        [JsonProperty("created_at")] public DateTime CreationDate;

        [JsonProperty("updated_at")] public DateTime ModificationDate;

        /// <summary>
        /// Copying a Scenario copies only the list references, so both copies share the same Files
        /// and Skills lists.
        /// </summary>
        [JsonProperty("scenario_files")] public List<FileInformation> Files;
    }
}
