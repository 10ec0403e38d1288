/*
 * Drives the forest's time controls: Advance reads a year count from NumberOfYears and passes it
 * to ForestUpdateInteraction. Each OnForestUpdate from the IForestUpdater adds the reported years
 * to a running total shown as "N ans". The component registers itself with DependencyService in
 * Awake.
 */
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.Interactions;
using UnityEngine;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.UI
{
	public class Timeline : MonoBehaviour
	{
		[SerializeField] private ForestUpdateInteraction _forestUpdateInteraction;

		[SerializeField] private TMPro.TMP_Text _plotAgeText;
		[SerializeField] private TMPro.TMP_InputField _updateField;
		[SerializeField] private Button _updateButton;

		private IForestUpdater _forestUpdater;

		private int _totalYearsPassed = 0;

		public string NumberOfYears { get; set; }

		private bool _isCursorLocked = false;
		private bool _isSidePanelLargeSize = false;

		// ==================================================================
		// UNITY LIFECYCLE
		// ==================================================================

		private void Awake()
		{
			DependencyService.RegisterService(this);
			_forestUpdater = DependencyService.GetService<IForestUpdater>();
			_forestUpdater.OnForestUpdate += UpdateTimeline;
			SetInputFieldValue(1);
		}

		public void Advance()
		{
			// A failed parse leaves 0, so blank, non-numeric, zero or negative input such as "-3"
			// becomes 1.
			int.TryParse(NumberOfYears, out int numberOfYears);

			if (numberOfYears < 1)
			{
				numberOfYears = 1;
				SetInputFieldValue(1);
			}

			_forestUpdateInteraction.UpdateForest(numberOfYears);
		}

		private void SetInputFieldValue(int value)
		{
			// Set without notify, so the field's change listeners don't fire for this write from
			// code.
			_updateField.SetTextWithoutNotify(value.ToString());
			NumberOfYears = value.ToString();
		}

		private void UpdateTimeline(int value)
		{
			// Years are summed from this component's Awake onward.
			_totalYearsPassed += value;
			TMP_IntegerText.SetText(_plotAgeText, _totalYearsPassed, "", " ans");
		}

		/// <summary>
		/// Enable or disable the timeline controls
		/// </summary>
		/// <param name="value">True to enable, false to disable</param>
		public void Enable(bool value)
		{
			_updateField.interactable = value;
			_updateButton.interactable = value;
		}
	}
}
