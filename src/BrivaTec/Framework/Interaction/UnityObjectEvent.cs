using System;
using UnityEngine.Events;

namespace BrivaTec.Framework.Interaction
{
    /// <summary>
    /// A serializable event with one argument of any type (a point, a value, a transform).
    /// </summary>
    [Serializable]
    public class UnityObjectEvent : UnityEvent<object>
    {
    }
}
