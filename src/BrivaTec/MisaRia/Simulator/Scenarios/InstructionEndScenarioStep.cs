/*
 * Ends an instruction phase with an on-screen validation button. StartStep labels and shows the
 * button and hooks its click to OnStepValidate. The ValidateStep listener, added in the
 * constructor, hides and unhooks the button. It then turns every action, the timeline, and four
 * menu panels back on, and raises the autosave flag. This reverses the restrictions that the
 * instruction start step applies.
 */
using BrivaTec.Framework.Core;
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.Framework.Settings;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Interactions;
using BrivaTec.MisaRia.Simulator.Saves;
using BrivaTec.MisaRia.Simulator.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static BrivaTec.MisaRia.Simulator.UI.PrincipalMenu;

namespace BrivaTec.MisaRia.Simulator.Scenarios
{
    public class InstructionEndScenarioStep : IScenarioStep
    {
        private ActionMenu _actionMenu;
        private Timeline _timeline;
        private PrincipalMenu _principalMenu;
        private Button _button;
        private TMP_Text _labelText;

        private InstructionActivity _instructionActivity;

        public InstructionEndScenarioStep(Button button, TMP_Text labelText,  InstructionActivity instructionActivity)
        {
            _actionMenu = DependencyService.GetService<ActionMenu>();
            _timeline = DependencyService.GetService<Timeline>();
            _principalMenu = DependencyService.GetService<PrincipalMenu>();
            _button = button;
            _labelText = labelText;
            _instructionActivity = instructionActivity;
            OnStepStart = new UnityEvent();
            OnStepValidate = new UnityEvent();
            // Adding the listener here, before any click can occur, means the restore logic runs
            // on the first validation.
            OnStepValidate.AddListener(ValidateStep);
        }

        private void ValidateStep()
        {
            _button.gameObject.SetActive(false);
            _button.interactable = false;
            // This removes the same Invoke delegate that StartStep added, so a later StartStep on
            // this button does not stack a second click listener.
            _button.onClick.RemoveListener(OnStepValidate.Invoke);
            // Every interaction is re-enabled, regardless of which ones the activity allowed.
            _actionMenu.EnableAllInteractions();
            _timeline.Enable(true);
            _principalMenu.EnableInformationSubPanel(InformationSubPanel.Inventory, true);
            _principalMenu.EnableInformationSubPanel(InformationSubPanel.Mark,true);
            _principalMenu.EnableSubPanel(SubPanel.HistoIBP, true);
            _principalMenu.EnableSubPanel(SubPanel.Filter, true);
            // This only raises a static flag; the save itself is left to SaveManager.
            SaveManager.PrepareAutoSave = true;
        }

        public string ID { get; set; }

        public int StepIndex { get; set; }

        public bool IsValidated { get; set; }

        public void StartStep()
        {
            // The label is a fixed string and is not taken from the activity.
            _labelText.text = "Valider les tâches de la consigne";
            _button.interactable = true;
            _button.gameObject.SetActive(true);
            _button.onClick.AddListener(OnStepValidate.Invoke);
        }

        public UnityEvent OnStepStart { get; set; }

        public UnityEvent OnStepValidate { get; set; }

        public IStepValidator StepValidator { get; set; }
    }
}
