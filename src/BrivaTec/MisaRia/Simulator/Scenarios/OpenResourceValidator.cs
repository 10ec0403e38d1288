/*
 * Validates an open-resource step as soon as StartCheck runs, calling OnValidate directly with no
 * condition, so the callback must be assigned before checking starts.
 */
using System;
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.MisaRia.Common.Data;

namespace BrivaTec.MisaRia.Simulator.Scenarios
{
    public class OpenResourceValidator : IStepValidator
    {
        public Action OnValidate { get; set; }

        private OpenResourceTask _task;

        public OpenResourceValidator(OpenResourceTask task)
        {
            _task = task;
        }

        public void StartCheck()
        {
            OnValidate();
        }
    }
}
