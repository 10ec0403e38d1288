/*
 * Skill record from JSON; the num key is read as text and held in Number.
 */
using Newtonsoft.Json;
namespace BrivaTec.MisaRia.Common.Lms
{
    public struct Skill
    {
        [JsonProperty("id")] public int Id;

        [JsonProperty("num")] public string Number;

        [JsonProperty("name")] public string Name;
    }
}
