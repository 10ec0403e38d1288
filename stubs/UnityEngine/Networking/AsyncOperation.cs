// Stand-in for UnityEngine.AsyncOperation: an operation that the frame loop completes; a
// coroutine that yields it resumes once isDone, and completed is raised on the main thread.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> _completed;

        public bool isDone { get; private set; }

        /// <summary>Raised when the operation is done; a handler added after that is called at once.</summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value(this);
                }
                else
                {
                    _completed += value;
                }
            }
            remove => _completed -= value;
        }

        internal void Complete()
        {
            isDone = true;
            var handlers = _completed;
            _completed = null;
            try
            {
                handlers?.Invoke(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
