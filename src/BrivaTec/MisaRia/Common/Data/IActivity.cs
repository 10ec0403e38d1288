/*
 * Contract for an activity: its type, its title and a Unity colour.
 */
using Newtonsoft.Json;

namespace BrivaTec.MisaRia.Common.Data
{
    public interface IActivity
    {
        /// <summary>
        /// Order -3 and -2 write Type and then Title ahead of any property that sets no Order.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(Order = -3)]
        ActivityType Type { get; set; }

        [Newtonsoft.Json.JsonProperty(Order = -2)]
        string Title { get; set; }

        UnityEngine.Color GetColor();
    }
}
