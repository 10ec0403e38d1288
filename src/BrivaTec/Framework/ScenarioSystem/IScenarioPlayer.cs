/*
 * Contract for a scenario player: an ID, the ordered steps, the current index, a finish event and
 * a callback given each validated step's index.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace BrivaTec.Framework.ScenarioSystem
{
    public interface IScenarioPlayer
    {
        string ID { get; }

        int CurrentStepIndex { get; }

        List<IScenarioStep> ScenarioStepList { get; }

        UnityEvent OnScenarioFinish { get; set; }

        Action<int> OnStepValidate { get; set; }

        void StartScenario();
    }
}
