using BrivaTec.MisaRia.Common.Data;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.UI
{
	public class ScenarioListUI : MonoBehaviour
	{
		[SerializeField] private ScenarioToggle _scenarioTogglePrefab;
		[SerializeField] private Transform _scenarioToggleParent;

		[SerializeField] private ToggleGroup _toggleGroup;

		/// <summary>
		/// Add a toggle base on a scenario data
		/// </summary>
		/// <param name="scenario">The scenario data</param>
		/// <param name="onClick">Method to call when clicked</param>
		public void AddToggle(Scenario scenario, UnityAction<Scenario> onClick)
		{
			ScenarioToggle scenarioToggle = Instantiate(_scenarioTogglePrefab, _scenarioToggleParent);
			// List entries get no double-click action.
			scenarioToggle.Initialize(scenario, onClick, null, _toggleGroup);
		}

		/// <summary>
		/// Untoggle all toggles
		/// </summary>
		public void ToggleOffEverything()
		{
			_toggleGroup.SetAllTogglesOff();
		}

		public void RemoveChildren()
		{
			// Destroy only takes effect at the end of the frame. The child count and indices
			// therefore stay the same while this loop runs.
			for (int i = 0; i < _scenarioToggleParent.childCount; i++)
			{
				Destroy(_scenarioToggleParent.GetChild(i).gameObject);
			}
		}
	}
}
