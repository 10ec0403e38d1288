// Stand-in for Unity's coroutines: a stack of enumerators resumed by EngineLoop after Update
// (null, a nested IEnumerator, Coroutine or AsyncOperation) or at the end of the frame (WaitForEndOfFrame).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitingOn;
        private bool _resumedThisFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
            _stack.Push(routine);
        }

        internal MonoBehaviour Owner { get; }

        internal IEnumerator Routine { get; }

        internal bool Done { get; private set; }

        internal void Stop()
        {
            if (!Done)
            {
                Done = true;
                EngineLoop.CoroutineEnded(this);
            }
        }

        /// <summary>Resumes the routine if what it waits on allows it at this point of the frame.</summary>
        internal void Step(bool endOfFrame)
        {
            if (Done)
            {
                return;
            }
            if (endOfFrame)
            {
                if (!(_waitingOn is WaitForEndOfFrame))
                {
                    _resumedThisFrame = false;
                    return;
                }
            }
            else if (_waitingOn is WaitForEndOfFrame || _waitingOn is Coroutine c && !c.Done
                || _waitingOn is AsyncOperation op && !op.isDone || _resumedThisFrame)
            {
                return;
            }
            _waitingOn = null;
            while (_stack.Count > 0)
            {
                var top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (Done)
                {
                    return;
                }
                if (!more)
                {
                    _stack.Pop();
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _waitingOn = current;
                _resumedThisFrame = !endOfFrame;
                return;
            }
            Stop();
        }
    }
}
