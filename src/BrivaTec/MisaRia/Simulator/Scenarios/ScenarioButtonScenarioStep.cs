/*
 * Waits for a click on a supplied button that shows a custom label. StartStep sets the label,
 * shows and enables the button, and hooks its click to OnStepValidate. The ValidateStep listener,
 * added in the constructor, hides and disables the button, removes that click hook, and raises the
 * autosave flag.
 */
using BrivaTec.Framework.Core;
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.MisaRia.Common.Data;
using UnityEngine;
using UnityEngine.Events;
using BrivaTec.MisaRia.Simulator.Interactions;
using TMPro;
using UnityEngine.UI;
using BrivaTec.MisaRia.Simulator.Saves;
using BrivaTec.Framework.Settings;

namespace BrivaTec.MisaRia.Simulator.Scenarios
{
    public class ScenarioButtonScenarioStep : IScenarioStep
    {
        private Button _button;
        private TMP_Text _labelText;
        private string _label;

        public ScenarioButtonScenarioStep(Button button, TMP_Text labelText, string label)
        {
            _button = button;
            _labelText = labelText;
            _label = label;
            OnStepStart = new UnityEvent();
            OnStepValidate = new UnityEvent();
            OnStepValidate.AddListener(ValidateStep);
        }

        private void ValidateStep()
        {
            _button.gameObject.SetActive(false);
            _button.interactable = false;
            // The removed delegate is the same OnStepValidate.Invoke added in StartStep, so the
            // removal matches it and clicks stop validating this step.
            _button.onClick.RemoveListener(OnStepValidate.Invoke);
            // The flag is set on every validation, so each completed button step asks for an
            // autosave.
            SaveManager.PrepareAutoSave = true;

        }

        public string ID { get; set; }

        public int StepIndex { get; set; }

        public bool IsValidated { get; set; }

        public void StartStep()
        {
            // The label is applied each time the step starts, because the button and text may be
            // shared with other steps.
            _labelText.text = _label;
            _button.interactable = true;
            _button.gameObject.SetActive(true);
            _button.onClick.AddListener(OnStepValidate.Invoke);
        }

        public UnityEvent OnStepStart { get; set; }

        public UnityEvent OnStepValidate { get; set; }

        public IStepValidator StepValidator { get; set; }
    }
}
