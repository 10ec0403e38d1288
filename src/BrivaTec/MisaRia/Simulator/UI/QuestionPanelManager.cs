using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Common.Data;
using UnityEngine;
using UnityEngine.Events;

namespace BrivaTec.MisaRia.Simulator.UI
{
	/// <summary>
	/// Routes each question to the panel for its type, and owns the scenario countdown timer.
	/// </summary>
	public class QuestionPanelManager : MonoBehaviour
	{
		[SerializeField] private NumericalQuestionPanel _numericalQuestionPanel;
		[SerializeField] private MultiAnswerQuestionPanel _multiAnswerQuestionPanel;
		[SerializeField] private FreeQuestionPanel _freeQuestionPanel;

		[SerializeField] private GameObject _timerObject;
		[SerializeField] private TMPro.TMP_Text _timerText;

		private UnityEvent _onSubmit = new UnityEvent();

		/// <summary>
		/// This -1 is replaced by StopTimer in Awake, so the timer starts stopped at 0.
		/// </summary>
		private float _timerSeconds = -1;
		private bool _isTimerRunning = true;

		// ==================================================================
		// UNITY LIFECYCLE
		// ==================================================================

		private void Awake()
		{
			DependencyService.RegisterService(this);
			StopTimer();
		}

		private void Update()
		{
			UpdateTimer();
		}

		// ==================================================================
		// PUBLIC METHODS
		// ==================================================================

		/// <summary>
		/// Display the question on the panel or a new one if there's no question
		/// </summary>
		/// <param name="scenarioStepIndex">Scenario step index</param>
		/// <param name="question">The question</param>
		/// <param name="onSubmit">Method to gather data</param>
		public void ShowQuestionPanel(int scenarioStepIndex, IQuestion question, UnityAction onSubmit)
		{
			if (question is NumericalQuestion numericalQuestion)
			{
				// Panels receive _onSubmit.Invoke rather than onSubmit, so whichever listener is
				// set below runs at submit.
				_numericalQuestionPanel.Show(scenarioStepIndex, numericalQuestion, _onSubmit.Invoke);
			}
			else if (question is MultiAnswerQuestion multiAnswerQuestion)
			{
				_multiAnswerQuestionPanel.Show(scenarioStepIndex, multiAnswerQuestion, _onSubmit.Invoke);
			}
			else if (question is FreeQuestion freeQuestion)
			{
				_freeQuestionPanel.Show(scenarioStepIndex, freeQuestion, _onSubmit.Invoke);
			}

			// Only the latest caller's callback is kept. An unknown question type shows no panel
			// but still replaces it.
			_onSubmit.RemoveAllListeners();
			_onSubmit.AddListener(onSubmit);
		}

		/// <summary>
		/// Start the scenario timer
		/// </summary>
		/// <param name="seconds">Starting seconds</param>
		public void StartTimer(int seconds)
		{
			_timerSeconds = seconds;
			_timerObject.SetActive(true);
			ResumeTimer();
		}

		/// <summary>
		/// Stop the scenario timer
		/// </summary>
		public void StopTimer()
		{
			_timerSeconds = 0;
			_timerObject.SetActive(false);
			PauseTimer();
		}

		/// <summary>
		/// Update the timer every frame
		/// </summary>
		private void UpdateTimer()
		{
			if (!_isTimerRunning)
			{
				return;
			}

			_timerSeconds -= Time.deltaTime;

			// For example, 125.4 s shows "02:05". While running, the value keeps falling below
			// zero and the text stays on the expired message.
			if (_timerSeconds > 0)
			{
				int minutes = (int)(_timerSeconds / 60);
				int remainingSeconds = (int)(_timerSeconds % 60);

				_timerText.text = $"Temps restant : {minutes:D2}:{remainingSeconds:D2}";
			}
			else
			{
				_timerText.text = "Temps écoulé";
			}
		}

		/// <summary>
		/// Pause the scenario timer
		/// </summary>
		public void PauseTimer()
		{
			_isTimerRunning = false;
		}

		/// <summary>
		/// Resume the scenario timer
		/// </summary>
		public void ResumeTimer()
		{
			_isTimerRunning = true;
		}

		/// <summary>
		/// Get the current timer seconds
		/// </summary>
		/// <returns>Seconds </returns>
		public int GetTimerSeconds()
		{
			// A paused or stopped timer reports 0. A running one is truncated and can be negative
			// after expiry.
			if (_isTimerRunning)
			{
				return (int)_timerSeconds;
			}

			return 0;
		}
	}
}
