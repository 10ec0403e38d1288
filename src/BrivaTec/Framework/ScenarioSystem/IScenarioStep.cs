using UnityEngine.Events;

namespace BrivaTec.Framework.ScenarioSystem
{
    public interface IScenarioStep
    {
        string ID { get; set; }

        /// <summary>
        /// Use "-1" as default value.
        /// </summary>
        int StepIndex { get; set; }

        /// <summary>
        /// For future Scenario save feature
        /// </summary>
        bool IsValidated { get; set; }

        void StartStep();

        /// <summary>
        /// This event is dedicated for containing initialization logic.
        /// </summary>
        UnityEvent OnStepStart { get; set; }

        /// <summary>
        /// Separate from OnStepStart, which holds initialization logic.
        /// </summary>
        UnityEvent OnStepValidate { get; set; }

        /// <summary>
        /// The validator's OnValidate decides when this step counts as done.
        /// </summary>
        IStepValidator StepValidator { get; set; }
    }
}
