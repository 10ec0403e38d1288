/*
 * JSON shape of a file: its URL under the attachment key, its type, its creation time and the
 * linked scenario, read from a nested object of the form {"id": n}.
 */
using Newtonsoft.Json;

namespace BrivaTec.MisaRia.Common.Lms
{
    public struct FileInformation
    {
        [JsonProperty("attachment")] public string Url;
        
        [JsonProperty("file_type")] public string FileType;
        
        [JsonProperty("created_at")] public System.DateTime CreationDate;
        
        [JsonProperty("scenario")] public ScenarioId ScenarioId;
    }
    
    public enum FileNature { [JsonProperty("auto")] Auto, [JsonProperty("manual")] Manual }
}
