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
        
        public void StartCheck()
        {
            _timer = new System.Timers.Timer(_time * 1000);
            _timer.Elapsed += TimerOnElapsed;
            _timer.Start();
            _timer.AutoReset = false;
        }

        private void TimerOnElapsed(System.Object sender, ElapsedEventArgs e)
        {
            OnValidate?.Invoke();
            _timer.Stop();
            _timer.Dispose();
        }
    }
}
