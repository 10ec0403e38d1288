/*
 * Lists the scenarios known to ScenarioManager as cards and keeps CurrentSession.Scenario as the
 * selected one. A single click only selects a scenario, while a double click or the open button
 * loads it into the edition panel and raises OnScenarioOpen. Reloads triggered by the edition
 * panel's save and refresh events keep the selection, but the refresh button clears it. Local
 * scenarios can be deleted one at a time or all at once after confirmation, and RefreshButtons
 * updates button states after each change of selection or content.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.ScenarioEditor.Cards;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.ScenarioEditor.EditorPanels
{
    public class ScenarioListPanel : MonoBehaviour
    {
        [SerializeField] private ScenarioEditionPanel _scenarioEditionPanel;

        [Space]
        [SerializeField] private GameObject _loadingPanel;

        [SerializeField] private Button _backButton;
        [SerializeField] private Button _createScenarioButton;
        [SerializeField] private Button _openScenarioButton;
        [SerializeField] private Button _refreshScenariosButton;
        [SerializeField] private Button _localScenarioFolderButton;
        [SerializeField] private Button _deleteLocalScenarioButton;
        [SerializeField] private Button _clearLocalScenariosButton;
        [SerializeField] private Button _unselectScenariosButton;

        [Space]
        [SerializeField] private ScrollRect _scenarioCardScrollView;
        [SerializeField] private GameObject _scenarioCardPrefab;
        
        [Space]
        [SerializeField] private UnityEvent _onScenarioOpen = new();
        [SerializeField] private UnityEvent _onBack = new();

        public UnityEvent OnScenarioOpen => _onScenarioOpen;
        public UnityEvent OnBack => _onBack;

        private CardGroup<Scenario> _scenarioCardGroup;
        
        // Initialize

        private void Awake()
        {
            // The edition panel is initialised only after this panel has added its listeners to
            // the panel's events.
            Initialize();
            _scenarioEditionPanel.Initialize();
        }

        /// <summary>
        /// The card group is single-select. A click selects without loading (loadAndRead false),
        /// and a double click opens whatever is current.
        /// </summary>
        private void Initialize()
        {
            // Initialize
            _scenarioCardGroup = new CardGroup<Scenario>(
                _scenarioCardScrollView.content, _scenarioCardPrefab,
                (scenario) => SelectScenario(scenario, false),
                (_) => OpenSelectedScenario(),
                false
            );

            // Saving or refreshing in the edition panel reloads the list and keeps the current
            // selection.
            _scenarioEditionPanel.OnScenarioSave.AddListener(() => Refresh().Forget());
            _scenarioEditionPanel.OnScenarioRefresh.AddListener(() => Refresh().Forget());
            
            // Events
            _backButton.onClick.AddListener(() => _onBack.Invoke());
            _createScenarioButton.onClick.AddListener(CreateScenario);
            _openScenarioButton.onClick.AddListener(OpenSelectedScenario);
            _deleteLocalScenarioButton.onClick.AddListener(TryDeleteSelectedLocalScenario);
            _refreshScenariosButton.onClick.AddListener(() => Refresh(false).Forget());
            _clearLocalScenariosButton.onClick.AddListener(TryClearLocalScenarios);
            // Opens the local scenario folder by passing a file URL to Application.OpenURL.
            _localScenarioFolderButton.onClick.AddListener(() => Application.OpenURL("file://" + ScenarioManager.GetFullDirectoryPath()));
            _unselectScenariosButton.onClick.AddListener(UnselectScenarios);
        }

        // Scenarios

        private async UniTaskVoid Refresh(bool keepCurrentScenarioSelected = true)
        {
            // The scenario is read before the reload so it can be found again afterwards.
            var previousScenario = CurrentSession.Scenario;
            await LoadScenarios();
            ReadScenarios();
            if (keepCurrentScenarioSelected && previousScenario != null)
            {
                if (previousScenario.IsLocal)
                {
                    // The scenario is looked up again by file name for local ones or by Id for
                    // others, so the selection uses the scenario returned by ScenarioManager after
                    // the reload rather than the old reference.
                    SelectScenario(ScenarioManager.GetScenario(previousScenario.FileName));
                }
                else
                {
                    SelectScenario(ScenarioManager.GetScenario(previousScenario.Id));   
                }
            }
            else
            {
                // Taken by the refresh button, which passes false, and whenever nothing was
                // selected.
                UnselectScenarios();
            }
        }

        private async UniTask LoadScenarios()
        {
            // The loading panel stays visible while scenarios are read asynchronously.
            _loadingPanel.SetActive(true);
            await ScenarioManager.ReadScenarios();
            _loadingPanel.SetActive(false);
        }
        
        private void ReadScenarios()
        {
            // Cards are rebuilt from scratch, which is why Refresh must select again afterwards.
            _scenarioCardGroup.ClearCards();
            foreach (var scenario in ScenarioManager.Scenarios)
            {
                _scenarioCardGroup.CreateCard(scenario);
            }
        }
        
        // Scenario buttons
        
        private void CreateScenario()
        {
            // The card must exist before SelectScenario, because SelectCard looks it up.
            var scenario = ScenarioManager.CreateScenario();
            _scenarioCardGroup.CreateCard(scenario);
            SelectScenario(scenario);
            _onScenarioOpen.Invoke();
        }
        
        private void SelectScenario(Scenario scenario, bool loadAndRead = true)
        {
            // A null scenario skips card selection and loading but still refreshes the buttons.
            CurrentSession.Scenario = scenario;
            if (CurrentSession.Scenario != null)
            {
                _scenarioCardGroup.SelectCard(CurrentSession.Scenario);
                // Only clicks pass false; other callers load the scenario into the edition panel
                // and read it.
                if (loadAndRead)
                {
                    _scenarioEditionPanel.LoadScenario(CurrentSession.Scenario);
                    _scenarioEditionPanel.ReadScenario();
                }
            }
            RefreshButtons();
        }
        
        private void OpenSelectedScenario()
        {
            // Does nothing when no scenario is selected.
            if (CurrentSession.Scenario != null)
            {
                _scenarioEditionPanel.LoadScenario(CurrentSession.Scenario);
                _scenarioEditionPanel.ReadScenario();
                _onScenarioOpen.Invoke();
            }
        }
        
        private void UnselectScenarios()
        {
            SelectScenario(null);
            // SelectScenario(null) leaves the card toggles alone, so they are cleared here.
            _scenarioCardGroup.UnselectCards();
        }
        
        private void TryDeleteSelectedLocalScenario()
        {
            // DeleteSelectedLocalScenario is passed as the callback for the confirmation panel.
            ChoicePanel.Instance.Show("Supprimer le scénario", "Voulez-vous supprimer ce sénario stocké localement sur cet ordinateur ? Cette opération est irréversible. Les données seront définitivement perdues.",  DeleteSelectedLocalScenario);
        }
        
        private void DeleteSelectedLocalScenario()
        {
            // The card is removed while CurrentSession.Scenario still points at the scenario being
            // deleted, and the selection is cleared only at the end.
            _scenarioCardGroup.RemoveCard(CurrentSession.Scenario);
            ScenarioManager.DeleteLocalScenario(CurrentSession.Scenario);
            UnselectScenarios();
        }
        
        private void TryClearLocalScenarios()
        {
            ChoicePanel.Instance.Show("Supprimer les scénarios", "Voulez-vous supprimer tous les sénarios stockés localement sur cet ordinateur ? Cette opération est irréversible. Les données seront définitivement perdues.",  ClearLocalScenarios);
        }
        
        private void ClearLocalScenarios()
        {
            // A copy of the list is iterated, so the loop is unaffected if a deletion changes
            // ScenarioManager.Scenarios.
            foreach (var scenario in new List<Scenario>(ScenarioManager.Scenarios))
            {
                if (scenario.IsLocal)
                {
                    // The selection is cleared before its scenario is deleted, so CurrentSession
                    // is not left pointing at it.
                    if (CurrentSession.Scenario == scenario)
                    {
                        UnselectScenarios();
                    }
                    _scenarioCardGroup.RemoveCard(scenario);
                    ScenarioManager.DeleteLocalScenario(scenario);
                }
            }

            RefreshButtons();
        }
        
        private void RefreshButtons()
        {
            // Open needs a selection, single delete needs a local selection, and clear needs at
            // least one local scenario.
            _openScenarioButton.interactable = CurrentSession.Scenario != null;
            _deleteLocalScenarioButton.interactable = CurrentSession.Scenario != null && CurrentSession.Scenario.IsLocal;
            _clearLocalScenariosButton.interactable = ScenarioManager.ContainsLocalScenarios();
        }
    }
}
