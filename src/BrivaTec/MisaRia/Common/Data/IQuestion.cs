/*
 * Contract for a question: its type, statement and feedback text, plus a Unity colour.
 */
using Newtonsoft.Json;

namespace BrivaTec.MisaRia.Common.Data
{
    public interface IQuestion
    {
        /// <summary>
        /// By these Order values, Type is written first, Statement second and Feedback after them.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(Order = -3)]
        QuestionType Type { get; set; }

        [Newtonsoft.Json.JsonProperty(Order = -2)]
        string Statement { get; set; }

        string Feedback { get; set; }

        UnityEngine.Color GetColor();
    }
}
