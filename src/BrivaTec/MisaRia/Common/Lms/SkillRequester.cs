/*
 * Read-only static helpers that fetch the skill list, or one skill by id, from the learning
 * management system through Requester. The JSON reply is unwrapped from a private struct keyed
 * "skills" or "skill".
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using BrivaTec.Framework.LearningManagementSystemConnection;
using System.Collections.Generic;
using UnityEngine;


namespace BrivaTec.MisaRia.Common.Lms
{
    public class SkillRequester : MonoBehaviour{

        private struct SkillListRequest{
            [JsonProperty("skills")]
            public List<Skill> Skills;
        }

        private struct SkillRequest{
            [JsonProperty("skill")]
            public Skill Skill;
        }

        public static async UniTask<List<Skill>> GetSkillList(string token){
            string response = await Requester.SendRequest(RequestMethod.GET, "/api/v1/skills", token);
            return JsonConvert.DeserializeObject<SkillListRequest>(response).Skills;
        }

        /// <summary>
        /// The id goes into the path; a reply without a "skill" key returns null instead of
        /// throwing.
        /// </summary>
        public static async UniTask<Skill> GetSkill(string token, int id){
            string response = await Requester.SendRequest(RequestMethod.GET, $"/api/v1/skills/{id}", token);
            return JsonConvert.DeserializeObject<SkillRequest>(response).Skill;
        }
    }

}
