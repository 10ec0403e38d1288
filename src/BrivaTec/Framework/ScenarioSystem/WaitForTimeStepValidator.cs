/*
 * Validates a step after a delay in seconds, using a one-shot thread-pool timer whose callback is
 * posted back to the thread that started the check.
 */
using System;
using System.Timers;
using UnityEngine;

namespace BrivaTec.Framework.ScenarioSystem
{
    public class WaitForTimeStepValidator : IStepValidator
    {
        public Action OnValidate { get; set; }

        [SerializeField]
        private float _time;

        public float WaitTime
        {
            get => _time;
            set => _time = value;
        }
        
        private System.Timers.Timer _timer;
        private System.Threading.SynchronizationContext _mainThreadContext;
        
        public void StartCheck()
        {
            _mainThreadContext = System.Threading.SynchronizationContext.Current;
            // Seconds become milliseconds, with a floor of 1 because Timer rejects a zero
            // interval; 2.5 gives 2500 and 0 gives 1.
            _timer = new System.Timers.Timer(Mathf.Max(_time * 1000, 1));
            _timer.Elapsed += TimerOnElapsed;
            _timer.AutoReset = false;
            _timer.Start();
        }

        private void TimerOnElapsed(System.Object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a pool thread, so OnValidate is posted to the captured context.
            // StartCheck must therefore run where SynchronizationContext.Current is set, such as
            // Unity's main thread.
            _mainThreadContext.Post(_ => OnValidate?.Invoke(), null);
            _timer.Stop();
            _timer.Dispose();
        }
    }
}
