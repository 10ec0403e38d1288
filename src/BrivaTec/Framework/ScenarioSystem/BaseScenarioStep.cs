/*
 * Holds the data shared by scenario steps: ID, index, start, finish and validate events, and an
 * optional validator. It also links the validator to the step. StartStep subscribes to the
 * validator before starting its check, and a validation marks the step validated and raises
 * OnStepValidate.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BrivaTec.Framework.ScenarioSystem
{
    public class BaseScenarioStep : IScenarioStep
    {
        [SerializeField,Space(10)] private string _ID;
        [SerializeField] private int _stepIndex;

        public string ID
        {
            get => _ID;
            set => _ID = value;
        }

        [SerializeField,Space(10)] private UnityEvent _onStepStart = null;

        public UnityEvent OnStepStart
        {
            get => _onStepStart;
            set => _onStepStart = value;
        }

        [SerializeField] private UnityEvent _onStepFinish = null;

        public UnityEvent OnStepFinish
        {
            get => _onStepFinish;
            set => _onStepFinish = value;
        }

        [SerializeField] private IStepValidator _stepValidator = null;

        public IStepValidator StepValidator
        {
            get => _stepValidator;
            set => _stepValidator = value;
        }

        [SerializeField] private UnityEvent _onStepValidate = null;

        public UnityEvent OnStepValidate
        {
            get
            {
                // Creating the event on first access lets callers add listeners even when none was
                // serialized.
                if (_onStepValidate == null)
                {
                    _onStepValidate = new UnityEvent();
                }

                return _onStepValidate;
            }
            set => _onStepValidate = value;
        }

        public bool IsValidated { get; set; } = false;

        public int StepIndex
        {
            get => _stepIndex;
            set => _stepIndex = value;
        }

        public virtual void StartStep()
        {
            if (StepValidator != null)
            {
                // Subscribed before StartCheck because a validator can report success
                // synchronously inside StartCheck, and that report would otherwise be missed.
                StepValidator.OnValidate += () =>
                {
                    IsValidated = true;
                    OnStepValidate.Invoke();
                };
                StepValidator.StartCheck();
            }
        }
    }
}
