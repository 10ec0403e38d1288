/*
 * Static helpers for the resource endpoints of the learning management system. Each request goes
 * through Requester with the caller's token, and the JSON reply is unwrapped from a private struct
 * keyed "resources" or "resource". CreateResource yields just an id, and UpdateResource then
 * uploads a title and a file to the path built from the resource's Id field.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using BrivaTec.Framework.LearningManagementSystemConnection;
using UnityEngine;
using System.Collections.Generic;
using System.IO;


namespace BrivaTec.MisaRia.Common.Lms
{
    public class ResourceRequester : MonoBehaviour{

        /// <summary>
        /// Represents a resources list request.
        /// </summary>
        private struct ResourceListRequest{
            [JsonProperty("resources")]
            public List<Resource> Resources;
        }

        /// <summary>
        /// Represents a resource request.
        /// </summary>
        private struct ResourceRequest{
            [JsonProperty("resource")]
            public Resource Resource;
        }



        public static async UniTask<List<Resource>> GetResourceList(string token){
            string response = await Requester.SendRequest(RequestMethod.GET, "/api/v1/resources", token);
            return JsonConvert.DeserializeObject<ResourceListRequest>(response).Resources;
        }

        public static async UniTask<int> CreateResource(string token){
            string response = await Requester.SendRequest(RequestMethod.POST, "/api/v1/resources/create_id", token);
            // A reply without a "resource" object makes the .Id access throw.
            return JsonConvert.DeserializeObject<ResourceRequest>(response).Resource.Id;
        }

        /// <summary>
        /// Takes a Data.Resource. Its Title is sent as the name field, and only the file name of
        /// AttachedFilePath is sent, so "C:/docs/guide.pdf" goes as "guide.pdf". Id is JsonIgnore
        /// there, so it must already hold the server id.
        /// </summary>
        public static async UniTask<Resource> UpdateResource(string token, byte[] attachedFileContent, Data.Resource resource){
            var titleFormLine = new RequestFormLine("resource[name]", resource.Title);
            var attachedFileFormLine = new RequestFormLine("resource[file]", attachedFileContent, Path.GetFileName(resource.AttachedFilePath));
            string response = await Requester.SendRequest(RequestMethod.PATCH, $"/api/v1/resources/{resource.Id}", token, titleFormLine, attachedFileFormLine);
            return JsonConvert.DeserializeObject<ResourceRequest>(response).Resource;
        }

        /// <summary>
        /// Returns the raw bytes for a full url supplied by the caller.
        /// </summary>
        public static async UniTask<byte[]> DownloadFile(string token, string url){
            return await Requester.SendByteDownloadRequest(url, token);
        }
    }

}
