/*
 * Switches between the login, scenario list and scenario edition panels so that only one of the
 * three is active at a time. Awake wires each panel's events to the matching load method, and
 * Start then shows the login panel. Every load method hides all three panels before activating its
 * own.
 */
using UnityEngine;
using BrivaTec.MisaRia.ScenarioEditor.EditorPanels;
using BrivaTec.MisaRia.ScenarioEditor.TaskPanels;

namespace BrivaTec.MisaRia.ScenarioEditor
{
	public class PanelLoader : MonoBehaviour
	{
		#region Parameters

		[SerializeField] private LoginPanel _loginPanel = null;
		[SerializeField] private ScenarioListPanel _scenarioListPanel = null;
		[SerializeField] private ScenarioEditionPanel _scenarioEditionPanel = null;

		[SerializeField] private ChoicePanel _choicePanel = null;

		#endregion

		#region Unity methods

		private void Awake()
		{
			Initialize();
		}

		private void Start()
		{
			LoadLoginPanel();
		}

		#endregion

		#region Private methods

		private void Initialize()
		{
			_loginPanel.OnLoad.AddListener(LoadScenarioListPanel);
			_scenarioListPanel.OnScenarioOpen.AddListener(LoadScenarioEditionPanel);
			_scenarioListPanel.OnBack.AddListener(LoadLoginPanel);
			_scenarioEditionPanel.OnBack.AddListener(LoadScenarioListPanel);
			// The choice panel is only set up here; no load method shows or hides it.
			_choicePanel.Instantiate();
		}

		private void LoadLoginPanel()
		{
			UnloadEveryPanel();
			_loginPanel.gameObject.SetActive(true);
		}

		private void LoadScenarioListPanel()
		{
			UnloadEveryPanel();
			_scenarioListPanel.gameObject.SetActive(true);
			// Entering the list also raises the edition panel's refresh event, whether the user
			// arrives from login or comes back from editing.
			_scenarioEditionPanel.OnScenarioRefresh.Invoke();
		}

		private void LoadScenarioEditionPanel()
		{
			UnloadEveryPanel();
			_scenarioEditionPanel.gameObject.SetActive(true);
		}

		private void UnloadEveryPanel()
		{
			_loginPanel.gameObject.SetActive(false);
			_scenarioListPanel.gameObject.SetActive(false);
			_scenarioEditionPanel.gameObject.SetActive(false);
		}

		#endregion
	}
}
