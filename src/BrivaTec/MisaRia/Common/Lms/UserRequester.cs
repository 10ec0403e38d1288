/*
 * User account and save-file calls against the learning management system, plus UserInformation,
 * the JSON shape of the account details. Every call sends the caller's token through Requester.
 * Replies are deserialized into a UserRequest, and one of its members, Information, Save or Saves,
 * is returned. Unlike the other requesters, this class is static, not a component.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using BrivaTec.Framework.LearningManagementSystemConnection;
using System.Collections.Generic;

namespace BrivaTec.MisaRia.Common.Lms
{
    /// <summary>
    /// Fields map to lower-case or snake_case JSON keys; created_at is kept as a raw string, not
    /// parsed into a date.
    /// </summary>
    public class UserInformation
    {
        [JsonProperty("id")]
        public int Id;
        [JsonProperty("firstname")]
        public string FirstName;
        [JsonProperty("lastname")]
        public string LastName;
        [JsonProperty("email")]
        public string Mail;
        [JsonProperty("created_at")]
        public string CreationDate;
    }

    public static class UserRequester
    {
        public static async UniTask<UserInformation> GetUserInformation(string token){
            string response = await Requester.SendRequest(RequestMethod.GET, "/api/v1/me.json", token);
            return JsonConvert.DeserializeObject<UserRequest>(response).Information;
        }

        /// <summary>
        /// Posts the file as multipart form data, with its nature as the lower-cased enum name and
        /// the scenario id as text, so the save is tied to that scenario.
        /// </summary>
        public static async UniTask<FileInformation> UploadSave(string token, byte[] fileBytes, string fileName, FileNature nature, int scenarioId){
            var fileFormLine = new RequestFormLine("file", fileBytes, fileName);
            var natureFormLine = new RequestFormLine("nature", nature.ToString().ToLower());
            var scenarioIdFormLine = new RequestFormLine("scenario_id", scenarioId.ToString());
            string response = await Requester.SendRequest(RequestMethod.POST, "/api/v1/users/user_files/upload", token, fileFormLine, natureFormLine, scenarioIdFormLine);
            return JsonConvert.DeserializeObject<UserRequest>(response).Save;
        }

        public static async UniTask<List<FileInformation>> GetSaveList(string token){
            string response = await Requester.SendRequest(RequestMethod.GET, "/api/v1/users/user_files", token);
            return JsonConvert.DeserializeObject<UserRequest>(response).Saves;
        }

        /// <summary>
        /// Returns the FileInformation for one save; DownloadFile is the call here that returns
        /// bytes.
        /// </summary>
        public static async UniTask<FileInformation> GetSave(string token, int id){
            string response = await Requester.SendRequest(RequestMethod.GET, "/api/v1/users/secured_attachments/" + id, token);
            return JsonConvert.DeserializeObject<UserRequest>(response).Save;
        }

        public static async UniTask<byte[]> DownloadFile(string token, string url){
            return await Requester.SendByteDownloadRequest(url, token);
        }
    }
}
