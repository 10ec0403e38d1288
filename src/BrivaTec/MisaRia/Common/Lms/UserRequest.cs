/*
 * User payload from JSON: the user's information, one file under user_file and a list of files
 * under user_files.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrivaTec.MisaRia.Common.Lms
{
    public struct UserRequest
    {
        [JsonProperty("user")] public UserInformation Information;

        [JsonProperty("user_file")] public FileInformation Save;

        [JsonProperty("user_files")] public List<FileInformation> Saves;
    }
}
