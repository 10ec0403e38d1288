/*
 * Shows a single pop-up as a scenario step and validates when the user dismisses it. The
 * constructor builds the pop-up and registers it with the manager, and StartStep asks the manager
 * to show it. A big pop-up is an information type with one Next button. Otherwise it is a
 * notification with Close and Understood buttons, and either button validates the step.
 */
using BrivaTec.Framework.Core;
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.UI;
using UnityEngine;
using UnityEngine.Events;

namespace BrivaTec.MisaRia.Simulator.Scenarios
{
    public class PopUpScenarioStep : IScenarioStep
    {
        private PopUpManager _popUpManager;

        public PopUpScenarioStep(string title, string content, bool isBig = false)
        {
            _popUpManager = DependencyService.GetService<PopUpManager>();

            OnStepStart = new UnityEvent();
            OnStepValidate = new UnityEvent();

            // isBig chooses the pop-up layout and its buttons; the title and content are used the
            // same way in both branches.
            if(isBig)
            {
                PopUpData popUpData = new PopUpData(PopUpType.Information, title, content);
                popUpData.CloseButtons.Add("Next");
                popUpData.ButtonActions["Next"] = () =>
                {
                    OnStepValidate.Invoke();
                };

                _popUpManager.Register(this, popUpData);
                // Returning here keeps the small pop-up from also being registered for this step.
                return;
            }
            
            PopUpData smallPopUpData = new PopUpData(PopUpType.Notification, title, content);
            smallPopUpData.CloseButtons.Add("Close");
            smallPopUpData.CloseButtons.Add("Understood");
            // Close and Understood run the same action, so either one ends the step.
            smallPopUpData.ButtonActions["Close"] = () =>
            {
                OnStepValidate.Invoke();
            };
            smallPopUpData.ButtonActions["Understood"] = () =>
            {
                OnStepValidate.Invoke();
            };

            _popUpManager.Register(this, smallPopUpData);

        }

        #region IScenarioStep

        public string ID { get; set; }

        public int StepIndex { get; set; }

        public bool IsValidated { get; set; }

        public void StartStep()
        {
            // The step shows only the pop-up registered for it in the constructor; nothing else
            // happens until a button validates the step.
            _popUpManager.ShowNext(this);
        }

        public UnityEvent OnStepStart { get; set; }

        public UnityEvent OnStepValidate { get; set; }

        public IStepValidator StepValidator { get; set; }

        #endregion
    }
}
