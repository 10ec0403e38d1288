/*
 * Opens an instruction phase. StartStep sets each interaction, the timeline, and the menu panels
 * on or off from the activity's EnabledActions and EnabledMenus lists, then shows the instruction
 * as a notification pop-up. Each interaction gets an explicit true or false value. Anything a
 * previous phase allowed but this activity omits is therefore switched off. Either pop-up button,
 * Close or Understood, invokes OnStepValidate. The end-of-instruction step later re-enables
 * everything.
 */
using BrivaTec.Framework.Core;
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.MisaRia.Common.Data;
using System;
using UnityEngine;
using UnityEngine.Events;
using BrivaTec.MisaRia.Simulator.Interactions;
using static BrivaTec.MisaRia.Simulator.UI.PrincipalMenu;
using BrivaTec.MisaRia.Simulator.UI;
using BrivaTec.Framework.Settings;

namespace BrivaTec.MisaRia.Simulator.Scenarios
{
    public class InstructionStartScenarioStep : IScenarioStep
    {
        private PopUpManager _popUpManager;
        private ActionMenu _actionMenu;
        private Timeline _timeline;
        private PrincipalMenu _principalMenu;

        private InstructionActivity _instructionActivity;

        public InstructionStartScenarioStep(InstructionActivity instructionActivity)
        {
            _popUpManager = DependencyService.GetService<PopUpManager>();
            _actionMenu = DependencyService.GetService<ActionMenu>();
            _timeline = DependencyService.GetService<Timeline>();
            _principalMenu = DependencyService.GetService<PrincipalMenu>();
            _instructionActivity = instructionActivity;
            OnStepStart = new UnityEvent();
            OnStepValidate = new UnityEvent();
            // The instruction uses a notification pop-up with the activity's title and statement,
            // rather than the larger information type.
            PopUpData popUpData = new PopUpData(PopUpType.Notification, instructionActivity.Title, instructionActivity.Statement);
            popUpData.CloseButtons.Add("Close");
            popUpData.CloseButtons.Add("Understood");
            // Both buttons run the same action, so dismissing the pop-up counts as acknowledging
            // it.
            popUpData.ButtonActions["Close"] = () =>
            {
                OnStepValidate.Invoke();
            };
            popUpData.ButtonActions["Understood"] = () =>
            {
                OnStepValidate.Invoke();
            };
            // Registration ties the pop-up to this step, so the ShowNext(this) call at the end of
            // StartStep can find it.
            _popUpManager.Register(this, popUpData);
        }
        public string ID { get; set; }

        public int StepIndex { get; set; }

        public bool IsValidated { get; set; }

        public void StartStep()
        {
            // Each call passes whether the matching action is listed; an unlisted action is
            // actively disabled, not left as it was.
            _actionMenu.EnableInteraction(Interaction.MultipleSelect, _instructionActivity.EnabledActions.Contains(EnabledAction.MultipleSelect));
            _actionMenu.EnableInteraction(Interaction.MarkForCut, _instructionActivity.EnabledActions.Contains(EnabledAction.CutMark));
            _actionMenu.EnableInteraction(Interaction.MarkForLog, _instructionActivity.EnabledActions.Contains(EnabledAction.LogMark));
            _actionMenu.EnableInteraction(Interaction.MarkForFuture, _instructionActivity.EnabledActions.Contains(EnabledAction.FutureMark));
            _actionMenu.EnableInteraction(Interaction.MarkZone, _instructionActivity.EnabledActions.Contains(EnabledAction.ZoneMark));
            // Unmark is enabled when any of the four marking actions is allowed. For example,
            // listing only ZoneMark still enables Unmark.
            _actionMenu.EnableInteraction(Interaction.Unmark, _instructionActivity.EnabledActions.Contains(EnabledAction.CutMark)
                                                           || _instructionActivity.EnabledActions.Contains(EnabledAction.LogMark)
                                                           || _instructionActivity.EnabledActions.Contains(EnabledAction.FutureMark)
                                                           || _instructionActivity.EnabledActions.Contains(EnabledAction.ZoneMark));
            // A single Cut action governs both branch cutting and tree cutting.
            _actionMenu.EnableInteraction(Interaction.CutBranch, _instructionActivity.EnabledActions.Contains(EnabledAction.Cut));
            _actionMenu.EnableInteraction(Interaction.CutTree, _instructionActivity.EnabledActions.Contains(EnabledAction.Cut));
            _actionMenu.EnableInteraction(Interaction.MeasureLine, _instructionActivity.EnabledActions.Contains(EnabledAction.LineMeasure));
            _actionMenu.EnableInteraction(Interaction.MeasureCircle, _instructionActivity.EnabledActions.Contains(EnabledAction.CircleMeasure));
            _actionMenu.EnableInteraction(Interaction.EquipmentCreation, _instructionActivity.EnabledActions.Contains(EnabledAction.AddEquipment));
            _actionMenu.EnableInteraction(Interaction.PlantSingle, _instructionActivity.EnabledActions.Contains(EnabledAction.SinglePlant));
            _actionMenu.EnableInteraction(Interaction.PlantLine, _instructionActivity.EnabledActions.Contains(EnabledAction.LinePlant));
            // Area planting is controlled by the BouquetPlan entry.
            _actionMenu.EnableInteraction(Interaction.PlantArea, _instructionActivity.EnabledActions.Contains(EnabledAction.BouquetPlan));
            _actionMenu.EnableInteraction(Interaction.AreaCreation, _instructionActivity.EnabledActions.Contains(EnabledAction.AddArea));

            // The timeline is usable only when UpdateForest is listed.
            _timeline.Enable(_instructionActivity.EnabledActions.Contains(EnabledAction.UpdateForest));

            // The information sub-panels and the sub-panels are gated by EnabledMenus, not
            // EnabledActions.
            _principalMenu.EnableInformationSubPanel(InformationSubPanel.Inventory, _instructionActivity.EnabledMenus.Contains(EnabledMenu.Inventory));
            _principalMenu.EnableInformationSubPanel(InformationSubPanel.Mark, _instructionActivity.EnabledMenus.Contains(EnabledMenu.Mark));
            _principalMenu.EnableSubPanel(SubPanel.HistoIBP, _instructionActivity.EnabledMenus.Contains(EnabledMenu.HistogramAndIBP));
            _principalMenu.EnableSubPanel(SubPanel.Filter, _instructionActivity.EnabledMenus.Contains(EnabledMenu.Filters));

            // The pop-up is shown last, so the restricted interface is already in place while the
            // user reads the instruction.
            _popUpManager.ShowNext(this);
        }

        public UnityEvent OnStepStart { get; set; }

        public UnityEvent OnStepValidate { get; set; }

        public IStepValidator StepValidator { get; set; }
    }
}
