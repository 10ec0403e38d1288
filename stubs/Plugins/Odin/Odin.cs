// Stand-in for Odin Inspector and Serializer (Sirenix): the serialized base classes are the Unity
// types (scene builders set their dictionary and interface fields), attributes do nothing, and the
// Sirenix.Utilities extensions that the project calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public abstract class SerializedMonoBehaviour : MonoBehaviour
    {
    }

    public abstract class SerializedScriptableObject : ScriptableObject
    {
    }
}

namespace Sirenix.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class OdinSerializeAttribute : Attribute
    {
    }
}

namespace Sirenix.Utilities
{
    public static class LinqExtensions
    {
        public static bool IsNullOrEmpty<T>(this IList<T> list) => list == null || list.Count == 0;
    }
}
