/*
 * Contract for objects exposing a settable parameterless UnityEvent.
 */
using UnityEngine.Events;

namespace BrivaTec.Framework.Events
{
    public interface IGlobalEvent
    {
        public UnityEvent Event { get; set; }
    }
}
