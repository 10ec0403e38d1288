using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.UI
{
	public class ScenarioToggle : MonoBehaviour
	{
		[SerializeField] private TMPro.TMP_Text _titleText;
		[SerializeField] private TMPro.TMP_Text _authorText;

		/// <summary>
		/// Call this method to initialize the prefab only after adding it to the scenario
		/// </summary>
		/// <param name="scenario">The scenario data</param>
		/// <param name="onClick">Method to call when clicked</param>
		/// <param name="onDoubleClick">Method to call when double clicked</param>
		/// <param name="toggleGroup">The toggle group component</param>
		public void Initialize(Scenario scenario, UnityAction<Scenario> onClick, UnityAction<Scenario> onDoubleClick, ToggleGroup toggleGroup)
		{
			Toggle toggle = GetComponent<Toggle>();
			toggle.group = toggleGroup;

			if (onClick != null)
			{
				// The listener fires on both select and deselect. Deselecting passes null so no
				// scenario stays selected on the caller's side.
				toggle.onValueChanged.AddListener((value) =>
				{
					if (value)
					{
						onClick(scenario);
						return;
					}

					onClick(null);
				});
			}

			if (onDoubleClick != null)
			{
				// The double-click handler is added only when it is not already on the toggle.
				toggle.GetOrAddComponent<DoubleClickHandler>().OnDoubleClick.AddListener(() => onDoubleClick(scenario));
			}

			SetValues(scenario);
		}

		/// <summary>
		/// Set the values of the toggle
		/// </summary>
		/// <param name="scenario">The scenario</param>
		private void SetValues(Scenario scenario)
		{
			// Unlike the save toggle, there is no null handling here, so scenario must not be
			// null.
			_titleText.text = scenario.Title;
			_authorText.text = scenario.Author;
		}
	}
}
