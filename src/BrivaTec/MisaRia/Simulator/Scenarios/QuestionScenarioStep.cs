/*
 * Presents a question as a scenario step and can start or stop a countdown on the question panel.
 * StartStep opens the panel and passes OnStepValidate.Invoke as the answer callback. The
 * ValidateStep listener stops the timer only if MakeTimerStopOnStepValidate was called. Both timer
 * options must be set before StartStep runs to take effect.
 */
using BrivaTec.Framework.Core;
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.Framework.Settings;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Saves;
using BrivaTec.MisaRia.Simulator.UI;
using UnityEngine;
using UnityEngine.Events;

namespace BrivaTec.MisaRia.Simulator.Scenarios
{
    public class QuestionScenarioStep : IScenarioStep
    {
        private QuestionPanelManager _questionPanelManager;
        private int _scenarioStepIndex;
        private IQuestion _question;

        private bool _startTimer;
        private bool _stopTimer;
        private Timer _timer;

        public QuestionScenarioStep(int scenarioStepIndex, IQuestion question)
        {
            _questionPanelManager = DependencyService.GetService<QuestionPanelManager>();
            _scenarioStepIndex = scenarioStepIndex;
            _question = question;
            OnStepStart = new UnityEvent();
            OnStepValidate = new UnityEvent();
            // ValidateStep is attached once, so it runs on every validation, including validations
            // raised from outside the panel callback.
            OnStepValidate.AddListener(ValidateStep);
        }

        /// <summary>
        /// Starting a timer needs its duration, so the Timer is stored together with the flag.
        /// </summary>
        public void MakeTimerStartOnStepStart(Timer timer)
        {
            _startTimer = true;
            _timer = timer;
        }

        /// <summary>
        /// Stopping needs no Timer object because StopTimer acts through the shared panel manager.
        /// A step can therefore stop a countdown that an earlier step started.
        /// </summary>
        public void MakeTimerStopOnStepValidate()
        {
            _stopTimer = true;
        }

        #region IScenarioStep

        public string ID { get; set; }

        public int StepIndex { get; set; }

        public bool IsValidated { get; set; }

        public void StartStep()
        {
            // The panel receives the step index and calls OnStepValidate.Invoke when it completes
            // the question.
            _questionPanelManager.ShowQuestionPanel(_scenarioStepIndex, _question, OnStepValidate.Invoke);
            if (_startTimer)
            {
                // The duration is converted to total seconds; for example, 2 minutes and 30
                // seconds gives 150.
                _questionPanelManager.StartTimer(_timer.Minutes * 60 + _timer.Seconds);
            }
        }

        public UnityEvent OnStepStart { get; set; }

        public UnityEvent OnStepValidate { get; set; }

        public IStepValidator StepValidator { get; set; }

        #endregion

        #region Private

        private void ValidateStep()
        {
            if (_stopTimer)
            {
                _questionPanelManager.StopTimer();
            }
        }

        #endregion
    }
}
