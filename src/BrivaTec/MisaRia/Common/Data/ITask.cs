/*
 * Contract for a task: its type, a statement text produced by GetStatement, and a Unity colour.
 */
using Newtonsoft.Json;

namespace BrivaTec.MisaRia.Common.Data
{
    public interface ITask
    {
        [Newtonsoft.Json.JsonProperty(Order = -2)] 
        TaskType Type { get; set; }
        
        string GetStatement();

        UnityEngine.Color GetColor();
    }
}
