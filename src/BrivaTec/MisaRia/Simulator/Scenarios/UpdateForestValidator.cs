/*
 * Validates a step once the forest has advanced by at least the task's duration in years, summing
 * the years reported by each forest update after StartCheck.
 */
using System;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Eden;

namespace BrivaTec.MisaRia.Simulator.Scenarios
{
    public class UpdateForestValidator : IStepValidator
    {
        public Action OnValidate { get; set; }

        private UpdateForestTask _task;
        private IForestUpdater _forestUpdater;
        private int _yearsPassed;

        public UpdateForestValidator(UpdateForestTask task)
        {
            _task = task;

            _forestUpdater = DependencyService.GetService<IForestUpdater>();
        }

        public void StartCheck()
        {
            _yearsPassed = 0;
            _forestUpdater.OnForestUpdate += PassTime;
        }

        private void PassTime(int years)
        {
            _yearsPassed += years;

            // Using >= lets an overshoot count: with Duration 10, updates of 4 and 8 years reach
            // 12 and validate, and then the handler unsubscribes.
            if(_yearsPassed >= _task.Duration)
            {
                _forestUpdater.OnForestUpdate -= PassTime;
                OnValidate();
            }
        }
    }
}
