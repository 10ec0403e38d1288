/*
 * Validates a step immediately: StartCheck calls OnValidate with no condition, so OnValidate must
 * be assigned first.
 */
using System;
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.MisaRia.Common.Data;

namespace BrivaTec.MisaRia.Simulator.Scenarios
{
    public class AutomaticValidator : IStepValidator
    {
        public Action OnValidate { get; set; }

        public void StartCheck()
        {
            OnValidate();
        }
    }
}
