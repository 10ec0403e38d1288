/*
 * Fetches reference modules the same way: a GET through Requester with the token, then
 * deserialization into a private wrapper struct whose single field is returned.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using BrivaTec.Framework.LearningManagementSystemConnection;
using UnityEngine;

namespace BrivaTec.MisaRia.Common.Lms
{
    public class ModuleRequester : MonoBehaviour
    {
        public static async UniTask<List<Module>> GetModuleList(string token)
        {
            var response = await Requester.SendRequest(RequestMethod.GET, "/api/v1/reference_modules", token);

            ModuleListRequest moduleListRequest = JsonConvert.DeserializeObject<ModuleListRequest>(response);

            // A reply without a "reference_modules" key leaves the field at its default, so
            // callers get null instead of an empty list.
            return moduleListRequest.Modules;
        }

        public static async UniTask<Module> GetModule(string token, int id)
        {
            // The id goes straight into the path, so id 7 requests "/api/v1/reference_modules/7".
            var response = await Requester.SendRequest(RequestMethod.GET, $"/api/v1/reference_modules/{id}", token);

            ModuleRequest moduleRequest = JsonConvert.DeserializeObject<ModuleRequest>(response);

            return moduleRequest.Module;
        }

        private struct ModuleListRequest
        {
            [JsonProperty("reference_modules")]
            public List<Module> Modules;
        }

        private struct ModuleRequest
        {
            /// <summary>
            /// Binds the "reference_module" key; if it is absent, Module stays null.
            /// </summary>
            [JsonProperty("reference_module")]
            public Module Module;
        }
    }
}
