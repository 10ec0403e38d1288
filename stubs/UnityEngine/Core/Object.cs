// Stand-in for UnityEngine.Object: names, Unity's "destroyed equals null", Destroy at the end of
// the frame, Instantiate as a deep copy of a hierarchy, and the Find* lookups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId = 1;
        private readonly int _id = _nextId++;
        internal bool _destroyed;

        private string _name = "";

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public int GetInstanceID() => _id;

        public override string ToString() => $"{name} ({GetType().Name})";

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed;
            bool bNull = b is null || b._destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null) && !o._destroyed;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;

        public override int GetHashCode() => _id;

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (obj is null || obj._destroyed)
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
            => (T)Clone(original, parent, instantiateInWorldSpace);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Instantiate(original, position, rotation, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var copy = (T)Clone(original, parent, false);
            var t = copy is GameObject g ? g.transform : (copy as Component)?.transform;
            if (t != null)
            {
                t.SetPositionAndRotation(position, rotation);
            }
            return copy;
        }

        public static Object Instantiate(Object original) => Clone(original, null, false);

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
            => (T)EngineLoop.FindObjects(typeof(T), includeInactive).FirstOrDefault();

        public static Object FindObjectOfType(Type type) => EngineLoop.FindObjects(type, false).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
            => EngineLoop.FindObjects(typeof(T), includeInactive).Cast<T>().ToArray();

        private static Object Clone(Object original, Transform parent, bool worldSpace)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopySerialized(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return copy;
            }
            if (original is not GameObject && original is not Component)
            {
                // MemberwiseClone also copies the readonly _id and the _destroyed flag, so this
                // copy has the same instance ID and hash code as the original. Reference-type
                // fields are shared with the original rather than copied. Unity gives every copy a
                // new instance ID.
                var copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var sourceGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var cloneGo = CloneHierarchy(sourceGo, map);
            cloneGo.name = sourceGo.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component c && c is not Transform)
                {
                    CopySerialized(c, (Component)pair.Value, map);
                }
            }
            var src = sourceGo.transform;
            if (parent != null)
            {
                cloneGo.transform.SetParent(parent, worldSpace);
                if (worldSpace)
                {
                    cloneGo.transform.SetPositionAndRotation(src.position, src.rotation);
                }
            }
            EngineLoop.Activate(cloneGo);
            return original is GameObject ? cloneGo : map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source._activeSelf) { layer = source.layer, tag = source.tag };
            map[source] = copy;
            var st = source.transform;
            var ct = copy.transform;
            map[st] = ct;
            if (st is RectTransform srt)
            {
                ct = copy.ReplaceTransformWithRect();
                map[st] = ct;
                var crt = (RectTransform)ct;
                crt.sizeDelta = srt.sizeDelta;
                crt.pivot = srt.pivot;
                crt.anchoredPosition = srt.anchoredPosition;
            }
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            foreach (var component in source._components)
            {
                if (component is Transform)
                {
                    continue;
                }
                var c = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(c);
                map[component] = c;
            }
            foreach (Transform child in st)
            {
                var childCopy = CloneHierarchy(child.gameObject, map);
                childCopy.transform.SetParentRaw(ct);
            }
            return copy;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
            {
                return false;
            }
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true)
                || f.DeclaringType.FullName?.StartsWith("Sirenix") == true || IsOdinSerialized(f);
        }

        private static bool IsOdinSerialized(FieldInfo f)
            => f.GetCustomAttributes(true).Any(a => a.GetType().Name == "OdinSerializeAttribute");

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f))
                    {
                        yield return f;
                    }
                }
            }
        }

        private static void CopySerialized(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
            }
            if (source is Behaviour b)
            {
                ((Behaviour)target).SetEnabledRaw(b.enabled);
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                // A delegate held in a copied field is shared with the clone. Unity does not
                // serialize delegates, so its clone keeps the field's initial value.
                case Delegate _:
                    return value;
                case Events.UnityEventBase unityEvent:
                    var eventCopy = (Events.UnityEventBase)Activator.CreateInstance(value.GetType());
                    unityEvent.CopyListenersTo(eventCopy, o => map.TryGetValue(o, out var mappedTarget) ? mappedTarget : o);
                    return eventCopy;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                    }
                    return arrayCopy;
                // Dictionaries are copied entry by entry here. Unity does not serialize
                // dictionaries, so its clone would not carry their contents over.
                case IDictionary dictionary:
                    var dictionaryCopy = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry e in dictionary)
                    {
                        dictionaryCopy[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
                    }
                    return dictionaryCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                    {
                        listCopy.Add(CopyValue(item, map, depth + 1));
                    }
                    return listCopy;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || depth > 8 || !(type.IsSerializable || type.IsValueType))
            {
                return value;
            }
            var copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!f.IsStatic)
                {
                    f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                }
            }
            return copy;
        }
    }
}
