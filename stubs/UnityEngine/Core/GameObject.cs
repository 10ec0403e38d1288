// Stand-in for UnityEngine.GameObject: components, activation, layers, tags and lookups.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal Scene _scene;
        internal bool _isPrefab;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool active, bool prefab = false)
        {
            this.name = name;
            _activeSelf = active;
            _isPrefab = prefab;
            _scene = SceneManager.GetActiveScene();
            Attach(new Transform());
            EngineLoop.RegisterRoot(this);
        }

        public Transform transform => (Transform)_components[0];

        public GameObject gameObject => this;

        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when the tag is not defined in
        /// the Tag Manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public Scene scene => transform.root.gameObject._scene;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && !_isPrefab && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string value) => tag == value;

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            EngineLoop.ActiveChanged(this, wasActive);
        }

        internal void Attach(Component component)
        {
            component._gameObject = this;
            _components.Add(component);
            if (component is Collider collider)
            {
                Physics.All.Add(collider);
            }
        }

        internal RectTransform ReplaceTransformWithRect()
        {
            if (_components[0] is RectTransform existing)
            {
                return existing;
            }
            var old = transform;
            var rect = new RectTransform();
            rect._gameObject = this;
            _components[0] = rect;
            rect.TakeOver(old);
            return rect;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform))
            {
                return ReplaceTransformWithRect();
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (required != null && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            EngineLoop.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => _components.FirstOrDefault(c => !c._destroyed && type.IsInstanceOfType(c));

        public Component GetComponent(string type) => _components.FirstOrDefault(c => !c._destroyed && c.GetType().Name == type);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed).OfType<T>().ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public Component GetComponentInChildren(Type type) => GetComponentsInChildren<Component>(false).FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var results = new List<T>();
            CollectInChildren(this, includeInactive, results, true);
            return results.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(this, includeInactive, results, true);
        }

        /// <summary>The object searched is searched whatever its state; below it, inactive objects are left out unless asked.</summary>
        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> results, bool isStart)
        {
            if (!includeInactive && !isStart && !go._activeSelf)
            {
                return;
            }
            results.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform._children.ToArray())
            {
                CollectInChildren(child.gameObject, includeInactive, results, false);
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    var c = t.gameObject.GetComponent<T>();
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return default;
        }

        /// <summary>
        /// The includeInactive argument is ignored, so components on inactive parents are always
        /// included. Unity leaves inactive objects out when it is false.
        /// </summary>
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var results = new List<T>();
            for (var t = transform; t != null; t = t.parent)
            {
                results.AddRange(t.gameObject.GetComponents<T>());
            }
            return results.ToArray();
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split('/');
                var root = EngineLoop.Roots().FirstOrDefault(g => g.name == parts[0] && g.activeInHierarchy);
                var t = root?.transform;
                for (int i = 1; i < parts.Length && t != null; i++)
                {
                    t = t.Find(parts[i]);
                }
                return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
            }
            return EngineLoop.AllGameObjects(false).FirstOrDefault(g => g.name == name);
        }
    }
}
