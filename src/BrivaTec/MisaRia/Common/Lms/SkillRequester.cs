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
            string skillFileContent = await Requester.SendRequest(RequestMethod.GET, "/api/v1/skills", token);
            return JsonConvert.DeserializeObject<SkillListRequest>(skillFileContent).Skills;
        }

        public static async UniTask<Skill> GetSkill(string token, int id){
            string skillFileContent = await Requester.SendRequest(RequestMethod.GET, $"/api/v1/skills/{id}", token);
            Skill skill = JsonConvert.DeserializeObject<SkillRequest>(skillFileContent).Skill;
            return skill;
        }
    }

}
