// Stand-in for UniTask's player-loop runner: the steps that Yield and Delay
// wait on run each frame before Update, on the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    internal static class UniTaskLoop
    {
        private static readonly ConcurrentQueue<Func<bool>> _added = new ConcurrentQueue<Func<bool>>();
        private static readonly List<Func<bool>> _steps = new List<Func<bool>>();

        static UniTaskLoop()
        {
            EngineLoop.PreUpdate += Run;
        }

        /// <summary>Completes at the next run of the loop; the host waits for it.</summary>
        public static UniTask NextFrame()
        {
            var source = new TaskCompletionSource<bool>();
            Post(() => source.SetResult(true));
            return new UniTask(source.Task);
        }

        /// <summary>Completes once `seconds` of game time have passed after this frame.</summary>
        public static UniTask After(float seconds)
        {
            var source = new TaskCompletionSource<bool>();
            int frame = Time.frameCount;
            float end = Time.time + seconds;
            Add(() =>
            {
                if (Time.frameCount == frame || Time.time < end)
                {
                    return true;
                }
                source.SetResult(true);
                return false;
            });
            return new UniTask(source.Task);
        }

        /// <summary>Runs an action on the main thread at the next run of the loop; the host waits for it.</summary>
        public static void Post(Action action)
        {
            EngineLoop.BeginWork();
            Add(() =>
            {
                try
                {
                    action();
                }
                finally
                {
                    EngineLoop.EndWork();
                }
                return false;
            });
        }

        /// <summary>Adds a step, run each frame from the next run of the loop until it returns false.</summary>
        private static void Add(Func<bool> step) => _added.Enqueue(step);

        private static void Run()
        {
            for (int count = _added.Count; count > 0 && _added.TryDequeue(out var step); count--)
            {
                _steps.Add(step);
            }
            foreach (var step in _steps.ToArray())
            {
                bool more;
                try
                {
                    more = step();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (!more)
                {
                    _steps.Remove(step);
                }
            }
        }
    }
}
