/*
 * Wraps a scenario id, so that JSON of the form {"id": n} binds to it.
 */
using Newtonsoft.Json;
namespace BrivaTec.MisaRia.Common.Lms
{
    public struct ScenarioId
    {
        [JsonProperty("id")] public int Id;
    }
}
