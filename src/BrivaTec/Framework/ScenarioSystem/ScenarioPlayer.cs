using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BrivaTec.Framework.ScenarioSystem
{
    /// <summary>
    /// Plays the steps of a scenario in order: each step is started, and the next one when the step
    /// raises its validation. A step may validate while it starts; a repeated validation is ignored.
    /// </summary>
    public class ScenarioPlayer : MonoBehaviour, IScenarioPlayer
    {
        [SerializeField] private string _id;
        [SerializeField] private UnityEvent _onScenarioFinish = new UnityEvent();

        private readonly List<IScenarioStep> _scenarioStepList = new List<IScenarioStep>();
        private readonly HashSet<IScenarioStep> _listenedSteps = new HashSet<IScenarioStep>();
        private int _lastValidatedIndex = -1;
        private int _nextIndex = -1;
        private bool _isPlaying;

        public string ID => _id;

        public int CurrentStepIndex { get; private set; } = -1;

        public List<IScenarioStep> ScenarioStepList => _scenarioStepList;

        public UnityEvent OnScenarioFinish
        {
            get => _onScenarioFinish;
            set => _onScenarioFinish = value;
        }

        public Action<int> OnStepValidate { get; set; }

        public void StartScenario()
        {
            PlayStep(0);
        }

        /// <summary>
        /// Plays the scenario from the step at that index (the end of the scenario when it is the step count).
        /// </summary>
        public void PlayStep(int index)
        {
            // The step at index may validate once, so the last validated index is set just below
            // it. Calling this again with an earlier index replays from that step.
            _lastValidatedIndex = index - 1;
            _nextIndex = index;

            // A validation raised while a step is starting lands here. It only records the next
            // index, which the loop below then plays. Steps that validate at once therefore do not
            // nest calls.
            if (_isPlaying)
            {
                return;
            }

            _isPlaying = true;
            while (_nextIndex >= 0)
            {
                int stepIndex = _nextIndex;
                _nextIndex = -1;
                StartStep(stepIndex);
            }
            _isPlaying = false;
        }

        private void StartStep(int index)
        {
            CurrentStepIndex = index;

            // An index equal to the step count finishes the scenario. For example, validating the
            // last of 5 steps plays index 5.
            if (index >= _scenarioStepList.Count)
            {
                _onScenarioFinish?.Invoke();
                return;
            }

            IScenarioStep step = _scenarioStepList[index];
            // The validation listener is added once per step instance, so replaying a step does
            // not subscribe it twice.
            if (_listenedSteps.Add(step))
            {
                step.OnStepValidate.AddListener(() => ValidateStep(step));
            }

            step.OnStepStart?.Invoke();
            step.StartStep();
        }

        private void ValidateStep(IScenarioStep step)
        {
            int index = _scenarioStepList.IndexOf(step);
            // A validation from a step that is not the current one, or that is already validated,
            // is ignored.
            if (index != CurrentStepIndex || index <= _lastValidatedIndex)
            {
                return;
            }

            _lastValidatedIndex = index;
            step.IsValidated = true;
            OnStepValidate?.Invoke(index);
            PlayStep(index + 1);
        }
    }
}
