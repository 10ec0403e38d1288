/*
 * Resource record from JSON: name, attachment URL, author, institution, and creation and update
 * times.
 */
using Newtonsoft.Json;
using System;

namespace BrivaTec.MisaRia.Common.Lms
{
    public struct Resource
    {
        [JsonProperty("id")] public int Id;

        [JsonProperty("name")] public string Name;

        [JsonProperty("attachment")] public string AttachedFileUrl;

        [JsonProperty("author")] public string Author;

        [JsonProperty("institution")] public string Institution;

        /// <summary>
        /// A missing date key leaves the field at default(DateTime), because these struct fields
        /// cannot be null.
        /// </summary>
        [JsonProperty("created_at")] public DateTime CreationDate;

        [JsonProperty("updated_at")] public DateTime ModificationDate;
    }
}
