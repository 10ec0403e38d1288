/*
 * Fetches training courses by sending a GET request through Requester with the caller's token. The
 * JSON reply is deserialized into a private wrapper struct, and the value inside it is returned.
 * The list call and the single-course call differ only in the path and the wrapper key.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.Framework.LearningManagementSystemConnection;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using System.Collections.Generic;
using UnityEngine;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using Object = UnityEngine.Object;

namespace BrivaTec.MisaRia.Common.Lms
{
    public class CourseRequester : MonoBehaviour
    {
        public static async UniTask<List<Course>> GetCourseList(string token)
        {
                var response = await Requester.SendRequest(RequestMethod.GET, "/api/v1/trainings", token);

                CourseListRequest courseListRequest = JsonConvert.DeserializeObject<CourseListRequest>(response);

                // If the reply has no "trainings" key, the struct field keeps its default, so this
                // returns null rather than an empty list.
                return courseListRequest.Courses;
        }

        public static async UniTask<Course> GetCourse(string token, int id)
        {

                var response = await Requester.SendRequest(RequestMethod.GET, $"/api/v1/trainings/{id}", token);

                CourseRequest courseRequest = JsonConvert.DeserializeObject<CourseRequest>(response);

                return courseRequest.Course;
        }

        /// <summary>
        /// Mirrors the reply shape {"trainings": [...]} so Newtonsoft can bind the array to
        /// Courses.
        /// </summary>
        private struct CourseListRequest
        {
            [JsonProperty("trainings")]
            public List<Course> Courses;
        }

        private struct CourseRequest
        {
            /// <summary>
            /// Binds the "training" key of {"training": {...}}; a missing key leaves Course null.
            /// </summary>
            [JsonProperty("training")] public Course Course;
        }
    }
}
