using System;
using UnityEngine.Events;

namespace BrivaTec.Framework.Interaction
{
    /// <summary>
    /// An event with one argument of any kind: the point hit, the value or the hand of an interaction.
    /// </summary>
    [Serializable]
    public class UnityObjectEvent : UnityEvent<object>
    {
    }
}
