// Stand-in for Unity's player loop: scene roots, the MonoBehaviour messages in Unity's order
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy), coroutines,
// Invoke, Destroy at the end of the frame, scene loading and the main-thread
// SynchronizationContext. The host (Player/) registers scenes and runs the frames.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly LinkedList<GameObject> _roots = new LinkedList<GameObject>();
        private static readonly Dictionary<GameObject, LinkedListNode<GameObject>> _rootNodes = new Dictionary<GameObject, LinkedListNode<GameObject>>();
        private static readonly List<Behaviour> _behaviours = new List<Behaviour>();
        private static readonly HashSet<Behaviour> _registered = new HashSet<Behaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour target, string method, float time)> _invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly List<(Object target, float time)> _destroys = new List<(Object, float)>();
        private static readonly List<GameObject> _prefabs = new List<GameObject>();
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly HashSet<Behaviour> _awoken = new HashSet<Behaviour>();
        private static readonly HashSet<Behaviour> _enabled = new HashSet<Behaviour>();
        private static readonly HashSet<Behaviour> _started = new HashSet<Behaviour>();
        private static readonly MainThreadContext _context = new MainThreadContext();
        private static string _pendingScene;
        private static bool _building;
        private static int _busy;

        public const float FrameStep = 1f / 30f;

        /// <summary>Raised each frame after FixedUpdate and before Update, for the packages' own player-loop steps.</summary>
        public static event Action PreUpdate;

        public static bool HasQuit { get; private set; }

        /// <summary>Registers the builder of a scene, called by SceneManager.LoadScene.</summary>
        public static void RegisterScene(string name, Action build) => _scenes[name] = build;

        /// <summary>A template outside every scene root, never active, that Instantiate copies; it goes with its scene.</summary>
        public static GameObject NewPrefab(string name)
        {
            var prefab = new GameObject(name, true, true);
            _prefabs.Add(prefab);
            return prefab;
        }

        /// <summary>Work that runs outside the frame (a web request, a file dialog): the host waits for it to settle.</summary>
        public static void BeginWork() => Interlocked.Increment(ref _busy);

        public static void EndWork() => Interlocked.Decrement(ref _busy);

        /// <summary>Runs an action on the main thread at the next frame.</summary>
        internal static void Post(Action action) => _context.Post(_ => action(), null);

        #region Registry

        internal static void RegisterRoot(GameObject go)
        {
            if (!go._isPrefab && !_rootNodes.ContainsKey(go))
            {
                _rootNodes[go] = _roots.AddLast(go);
            }
        }

        internal static void UnregisterRoot(GameObject go)
        {
            if (_rootNodes.Remove(go, out var node))
            {
                _roots.Remove(node);
            }
        }

        public static IEnumerable<GameObject> Roots() => _roots.Where(g => !g._destroyed).ToArray();

        internal static IEnumerable<GameObject> AllGameObjects(bool includeInactive)
        {
            var result = new List<GameObject>();
            foreach (var root in Roots())
            {
                Collect(root.transform, includeInactive, result);
            }
            return result;
        }

        private static void Collect(Transform t, bool includeInactive, List<GameObject> result)
        {
            if (!includeInactive && !t.gameObject.activeSelf)
            {
                return;
            }
            result.Add(t.gameObject);
            foreach (var child in t._children.ToArray())
            {
                Collect(child, includeInactive, result);
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            var all = AllGameObjects(includeInactive);
            if (type == typeof(GameObject))
            {
                return all.Cast<Object>().ToArray();
            }
            return all.SelectMany(g => g._components.Where(c => !c._destroyed && type.IsInstanceOfType(c)))
                .Where(c => includeInactive || c is not Behaviour b || b.enabled).Cast<Object>().ToArray();
        }

        #endregion

        #region Lifecycle

        internal static void ComponentAdded(Component component)
        {
            if (component is Behaviour b && _registered.Add(b))
            {
                _behaviours.Add(b);
                if (!_building && component.gameObject.activeInHierarchy)
                {
                    Wake(b);
                }
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (var b in go.GetComponentsInChildren<Behaviour>(true))
            {
                if (_registered.Add(b))
                {
                    _behaviours.Add(b);
                }
            }
            if (!_building && go.activeInHierarchy)
            {
                WakeHierarchy(go);
            }
        }

        private static void WakeHierarchy(GameObject go)
        {
            foreach (var b in go.GetComponentsInChildren<Behaviour>(false).OrderBy(b => b.GetInstanceID()).ToArray())
            {
                Wake(b);
            }
        }

        private static void Wake(Behaviour b)
        {
            if (b._destroyed || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            if (_awoken.Add(b))
            {
                Send(b, "Awake");
            }
            if (b.enabled && !b._destroyed && b.gameObject.activeInHierarchy && _enabled.Add(b))
            {
                Send(b, "OnEnable");
            }
        }

        private static void Sleep(Behaviour b)
        {
            if (_enabled.Remove(b))
            {
                Send(b, "OnDisable");
            }
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool isActive = go.activeInHierarchy;
            if (isActive == wasActive || _building)
            {
                return;
            }
            if (isActive)
            {
                WakeHierarchy(go);
                return;
            }
            foreach (var b in go.GetComponentsInChildren<Behaviour>(true))
            {
                Sleep(b);
                if (b is MonoBehaviour m)
                {
                    m.StopAllCoroutines();
                }
            }
        }

        internal static void ParentChanged(GameObject go, bool wasActive) => ActiveChanged(go, wasActive);

        internal static void EnabledChanged(Behaviour b)
        {
            if (_building || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            if (b.enabled)
            {
                Wake(b);
            }
            else
            {
                Sleep(b);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay) => _destroys.Add((obj, Time.time + delay));

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj._destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    var behaviours = go.GetComponentsInChildren<Behaviour>(true);
                    foreach (var child in behaviours)
                    {
                        Sleep(child);
                    }
                    foreach (var child in behaviours)
                    {
                        if (_awoken.Contains(child))
                        {
                            Send(child, "OnDestroy");
                        }
                    }
                    if (go.transform.parent != null)
                    {
                        go.transform.parent._children.Remove(go.transform);
                    }
                    UnregisterRoot(go);
                    MarkDestroyed(go.transform);
                    break;
                case Component c:
                    if (c is Behaviour b)
                    {
                        Sleep(b);
                        if (_awoken.Contains(b))
                        {
                            Send(b, "OnDestroy");
                        }
                        Forget(b);
                    }
                    c._destroyed = true;
                    c.gameObject?._components.Remove(c);
                    Physics.All.Remove(c as Collider);
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        private static void MarkDestroyed(Transform t)
        {
            foreach (var child in t._children.ToArray())
            {
                MarkDestroyed(child);
            }
            var go = t.gameObject;
            foreach (var c in go._components)
            {
                c._destroyed = true;
                Physics.All.Remove(c as Collider);
                if (c is Behaviour b)
                {
                    Forget(b);
                }
            }
            go._destroyed = true;
        }

        private static void Forget(Behaviour b)
        {
            _behaviours.Remove(b);
            _registered.Remove(b);
            _awoken.Remove(b);
            _enabled.Remove(b);
            _started.Remove(b);
            if (b is MonoBehaviour m)
            {
                m.StopAllCoroutines();
            }
        }

        #endregion

        #region Messages

        private static MethodInfo FindMessage(Type type, string name)
        {
            if (_messages.TryGetValue((type, name), out var method))
            {
                return method;
            }
            for (var t = type; t != null && method == null; t = t.BaseType)
            {
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod);
            }
            _messages[(type, name)] = method;
            return method;
        }

        internal static bool HasMessage(Behaviour b, string name) => FindMessage(b.GetType(), name) != null;

        /// <summary>Calls a message (Awake, OnTriggerEnter, ...) on a behaviour as Unity does: a thrown exception is logged.</summary>
        public static void Send(Behaviour b, string name, object argument = null)
        {
            var method = FindMessage(b.GetType(), name);
            if (method == null)
            {
                return;
            }
            try
            {
                var args = method.GetParameters().Length == 1 ? new[] { argument } : null;
                var result = method.Invoke(b, args);
                if (result is IEnumerator routine && b is MonoBehaviour m)
                {
                    m.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Invoke(MonoBehaviour b, string name, object argument) => Send(b, name, argument);

        /// <summary>
        /// The repeat argument is ignored: each scheduled call runs once, while Unity's
        /// InvokeRepeating calls again at that interval.
        /// </summary>
        internal static void ScheduleInvoke(MonoBehaviour target, string method, float delay, float repeat)
            => _invokes.Add((target, method, Time.time + delay));

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            owner._coroutines.Add(coroutine);
            _coroutines.Add(coroutine);
            coroutine.Step(false);
            return coroutine;
        }

        internal static void CoroutineEnded(Coroutine coroutine)
        {
            coroutine.Owner._coroutines.Remove(coroutine);
            _coroutines.Remove(coroutine);
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var c in _coroutines.ToArray())
            {
                c.Step(endOfFrame);
            }
        }

        #endregion

        #region Frames

        /// <summary>Builds the scene registered under that name, after destroying the current one.</summary>
        public static void LoadSceneNow(string name)
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            HasQuit = false;
            if (!_scenes.TryGetValue(name, out var build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (var root in Roots())
            {
                DestroyNow(root);
            }
            foreach (var prefab in _prefabs)
            {
                DestroyNow(prefab);
            }
            _prefabs.Clear();
            _invokes.Clear();
            SceneManager.SetActive(name);
            var before = new HashSet<Behaviour>(_behaviours);
            _building = true;
            try
            {
                build();
            }
            finally
            {
                _building = false;
            }
            foreach (var b in _behaviours.Where(b => !before.Contains(b)).OrderBy(b => b.GetInstanceID()).ToArray())
            {
                Wake(b);
            }
        }

        internal static void RequestScene(string name) => _pendingScene = name;

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            foreach (var b in _behaviours.ToArray())
            {
                if (b.isActiveAndEnabled && _awoken.Contains(b) && _started.Add(b))
                {
                    Send(b, "Start");
                }
            }
            _context.Pump();
            // FixedUpdate runs exactly once per frame here, while Unity runs it zero or more times
            // a frame to keep pace with its fixed time step.
            Call("FixedUpdate");
            Contacts.Send();
            InputSystem.InputAction.UpdateAll();
            PreUpdate?.Invoke();
            Call("Update");
            foreach (var invoke in _invokes.Where(i => i.time <= Time.time).ToArray())
            {
                _invokes.Remove(invoke);
                if (invoke.target)
                {
                    Send(invoke.target, invoke.method);
                }
            }
            ResumeCoroutines(false);
            _context.Pump();
            Call("LateUpdate");
            ResumeCoroutines(true);
            foreach (var d in _destroys.Where(d => d.time <= Time.time).ToArray())
            {
                _destroys.Remove(d);
                DestroyNow(d.target);
            }
            if (_pendingScene != null)
            {
                var scene = _pendingScene;
                _pendingScene = null;
                LoadSceneNow(scene);
            }
            Input.NextFrame();
            // Time moves by a fixed 1/30 s each frame whatever the wall clock does; Unity's time
            // follows the real time the frame took.
            Time.Advance(FrameStep);
        }

        private static void Call(string message)
        {
            foreach (var b in _behaviours.ToArray())
            {
                if (_started.Contains(b) && b.isActiveAndEnabled)
                {
                    Send(b, message);
                }
            }
        }

        /// <summary>Worker threads of the pool that are running work now.</summary>
        public static int BusyWorkerThreads()
        {
            ThreadPool.GetAvailableThreads(out int available, out _);
            ThreadPool.GetMaxThreads(out int max, out _);
            return max - available;
        }

        /// <summary>
        /// True while work started by the last input has not finished: posted continuations, requests in
        /// flight, a scene to load, or more pool threads at work than before the input, or work queued for them.
        /// </summary>
        public static bool IsBusy(int workerThreadsBefore)
            => _context.Pending > 0 || _busy > 0 || _pendingScene != null || BusyWorkerThreads() > workerThreadsBefore
                || ThreadPool.PendingWorkItemCount > 0;

        internal static bool RequestQuit()
        {
            if (!Application.AskWantsToQuit())
            {
                return false;
            }
            foreach (var b in _behaviours.ToArray())
            {
                Send(b, "OnApplicationQuit");
            }
            // As the player does when it quits, every live object is destroyed
            foreach (var root in Roots())
            {
                DestroyNow(root);
            }
            HasQuit = true;
            return true;
        }

        #endregion

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            private int _pending;

            public int Pending => _pending;

            public override void Post(SendOrPostCallback d, object state)
            {
                Interlocked.Increment(ref _pending);
                _queue.Enqueue((d, state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Current == this)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                Post(s =>
                {
                    d(s);
                    done.Set();
                }, state);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;

            public void Pump()
            {
                int count = _queue.Count;
                while (count-- > 0 && _queue.TryDequeue(out var item))
                {
                    try
                    {
                        item.callback(item.state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    finally
                    {
                        Interlocked.Decrement(ref _pending);
                    }
                }
            }
        }
    }
}
