/*
 * Start checks the session user, wires the buttons, clears the selection and lists the scenarios.
 * Picking a scenario reloads its saves asynchronously. The new-game and load buttons act on the
 * stored selection. Both paths set CurrentSession, download the online files when needed, then
 * load the simulation scene.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Plots;
using BrivaTec.MisaRia.Simulator.Saves;
using BrivaTec.MisaRia.Simulator.Scenarios;
using BrivaTec.MisaRia.Simulator.Session;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.UI
{
    /// <summary>
    /// Scene "MainMenu": the scenarios (local, and online when connected) and the saves of the chosen one;
    /// starts a new game on a scenario or loads a save in the simulation scene.
    /// </summary>
    public class MainMenu : MonoBehaviour
    {
        [SerializeField] private TMP_Text _userNameText;
        [SerializeField] private ScenarioListUI _scenarioListUI;
        [SerializeField] private SaveListUI _saveListUI;
        [SerializeField] private Button _newGameButton;
        [SerializeField] private Button _loadSaveButton;
        [SerializeField] private Button _quitButton;
        [SerializeField] private string _simulationSceneName = "Simulator";

        private Scenario _selectedScenario;
        private Save _selectedSave;

        private void Start()
        {
            CurrentSession.VerifyUserInformation();
            // Trim drops the space when one of the two names is empty.
            _userNameText.text = $"{CurrentSession.UserInformation.FirstName} {CurrentSession.UserInformation.LastName}".Trim();

            _newGameButton.onClick.AddListener(() => StartNewGame().Forget());
            _loadSaveButton.onClick.AddListener(() => LoadSave(_selectedSave).Forget());
            _quitButton.onClick.AddListener(Application.Quit);

            // A null selection disables both buttons until the user picks a scenario.
            SelectScenario(null);
            ShowScenarios().Forget();
        }

        private async UniTaskVoid ShowScenarios()
        {
            foreach (Scenario scenario in ScenarioManager.ReadLocalScenarios())
            {
                _scenarioListUI.AddToggle(scenario, SelectScenario);
            }

            // Online scenarios are added after the local ones, and only when the session counts as
            // connected.
            if (CurrentSession.IsConnected())
            {
                foreach (Scenario scenario in await ScenarioManager.ReadOnlineScenarios())
                {
                    _scenarioListUI.AddToggle(scenario, SelectScenario);
                }
            }
        }

        private void SelectScenario(Scenario scenario)
        {
            _selectedScenario = scenario;
            _newGameButton.interactable = scenario != null;
            ShowSaves(scenario).Forget();
        }

        private async UniTaskVoid ShowSaves(Scenario scenario)
        {
            // Clears the old toggles and the save selection first, so the load button cannot use a
            // save from the previous scenario.
            _saveListUI.RemoveChildren();
            SelectSave(null);

            if (scenario == null)
            {
                return;
            }

            List<Save> saves = scenario.IsLocal
                ? SaveManager.ReadLocalSaves(scenario.FileName)
                : await SaveManager.ReadOnlineSaves(scenario.Id);

            // If another scenario was picked while the online saves were loading, this older
            // result is dropped. Otherwise it would fill the list of the newer one.
            if (scenario != _selectedScenario)
            {
                return;
            }

            foreach (Save save in saves)
            {
                // A double click loads the save straight away, without the load button.
                _saveListUI.AddToggle(save, SelectSave, (doubleClickedSave) => LoadSave(doubleClickedSave).Forget());
            }
        }

        private void SelectSave(Save save)
        {
            _selectedSave = save;
            _loadSaveButton.interactable = save != null;
        }

        private async UniTaskVoid StartNewGame()
        {
            // The new-game button is interactable only with a scenario selected, so
            // _selectedScenario is set here.
            CurrentSession.Scenario = _selectedScenario;
            // The save is created first because the plot download for an online scenario is given
            // CurrentSession.Save.
            CurrentSession.CreateSave();

            if (!_selectedScenario.IsLocal)
            {
                await PlotManager.DownloadPlotFiles(_selectedScenario.ParcelId, CurrentSession.Save);
            }

            SceneManager.LoadScene(_simulationSceneName);
        }

        private async UniTaskVoid LoadSave(Save save)
        {
            CurrentSession.Scenario = _selectedScenario;
            CurrentSession.Save = save;

            // Local saves load straight away, while online saves first download their files.
            if (!save.IsLocal)
            {
                await SaveManager.DownloadSaveFiles(save);
            }

            SceneManager.LoadScene(_simulationSceneName);
        }
    }
}
