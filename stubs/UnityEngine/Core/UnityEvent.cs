// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvents that call their
// listeners in order; a listener that throws is logged and the others still run.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> _listeners = new List<Delegate>();

        protected void Add(Delegate listener) => _listeners.Add(listener);

        protected void Remove(Delegate listener) => _listeners.Remove(listener);

        public void RemoveAllListeners() => _listeners.Clear();

        /// <summary>
        /// Gives a copy of this event its listeners, as Instantiate copies persistent listeners: one on an object
        /// of the copied hierarchy calls that object's copy.
        /// </summary>
        internal void CopyListenersTo(UnityEventBase copy, Func<Object, Object> map)
        {
            foreach (var listener in _listeners)
            {
                var target = listener.Target is Object o ? map(o) : listener.Target;
                copy.Add(ReferenceEquals(target, listener.Target) ? listener : Delegate.CreateDelegate(listener.GetType(), target, listener.Method));
            }
        }

        protected void Call(Action<Delegate> call)
        {
            foreach (var listener in _listeners.ToArray())
            {
                try
                {
                    call(listener);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke() => Call(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0) => Call(d => ((UnityAction<T0>)d)(arg0));
    }
}
