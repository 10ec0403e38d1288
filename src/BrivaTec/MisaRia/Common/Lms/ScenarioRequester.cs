/*
 * Static helpers for the scenario endpoints, where the server's plural key is "scenarii". Each
 * call is sent through Requester with the caller's token and unwrapped from a private wrapper
 * struct. Listing and fetching deserialize full scenarios, while creation reads the same
 * "scenario" key into a ScenarioId and keeps only its Id. UpdateScenario uploads the definition as
 * text, and DownloadFile returns text rather than bytes.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;
using BrivaTec.Framework.LearningManagementSystemConnection;
using UnityEngine;


namespace BrivaTec.MisaRia.Common.Lms
{

    public class ScenarioRequester : MonoBehaviour{


        /// <summary>
        /// Represents a scenario list request.
        /// </summary>
        private struct ScenarioListRequest{
            [JsonProperty("scenarii")]
            public List<Scenario> Scenarios;
        }

        /// <summary>
        /// Represents a scenario request.
        /// </summary>
        private struct ScenarioRequest{
            [JsonProperty("scenario")]
            public Scenario Scenario;
        }

        /// <summary>
        /// Maps the same "scenario" key as ScenarioRequest but to a ScenarioId, so the create reply
        /// is read without deserializing a whole scenario.
        /// </summary>
        private struct ScenarioIdRequest{
            [JsonProperty("scenario")]
            public ScenarioId ScenarioId;
        }

        public static async UniTask<List<Scenario>> GetScenarioList(string token){
            string response = await Requester.SendRequest(RequestMethod.GET, "/api/v1/scenarii", token);
            return JsonConvert.DeserializeObject<ScenarioListRequest>(response).Scenarios;
        }

        public static async UniTask<Scenario> GetScenario(string token, int id){
            string response = await Requester.SendRequest(RequestMethod.GET, $"/api/v1/scenarii/{id}", token);
            return JsonConvert.DeserializeObject<ScenarioRequest>(response).Scenario;
        }
        
        public static async UniTask<int> CreateScenario(string token){
            string response = await Requester.SendRequest(RequestMethod.POST, "/api/v1/scenarii/create_id", token);
            return JsonConvert.DeserializeObject<ScenarioIdRequest>(response).ScenarioId.Id;
        }

        /// <summary>
        /// Sends the definition text under the scenario's FileName, together with its Title and
        /// ParcelId. The PATCH path uses scenario.Id, which is JsonIgnore in Data.Scenario, so it
        /// is not filled from JSON and must already hold the server id, such as the value returned
        /// by CreateScenario.
        /// </summary>
        public static async UniTask<Scenario> UpdateScenario(string token, string fileContent, Data.Scenario scenario){

            var fileFormLine = new RequestFormLine("scenario[file]", fileContent, scenario.FileName);
            var nameFormLine = new RequestFormLine("scenario[name]", scenario.Title);
            // Nested form key that links the scenario to a parcel by id.
            var parcelAttributesFormLine = new RequestFormLine("scenario[parcel_attributes][id]", scenario.ParcelId.ToString());
            
            string response = await Requester.SendRequest(RequestMethod.PATCH, $"/api/v1/scenarii/{scenario.Id}", token, fileFormLine, nameFormLine, parcelAttributesFormLine);
            return JsonConvert.DeserializeObject<ScenarioRequest>(response).Scenario;
        }

        public static async UniTask<string> DownloadFile(string token, string url){
            return await Requester.SendTextDownloadRequest(url, token);
        }
    }

}
