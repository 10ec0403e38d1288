/*
 * Hosts the editing view of one scenario, with four sub-panels shown one at a time through
 * toggles, plus back, save and revert actions. Callers must run Initialize, then LoadScenario to
 * hand the scenario to the parameter, activity and beacon panels, then ReadScenario to fill the UI
 * from it. The resource panel takes part only in initialization and switching. Saving writes the
 * three bound sub-panels back, persists CurrentSession.Scenario behind a loading overlay and
 * raises the save event. Back and revert only raise their events after confirmation, so the actual
 * closing or reloading is left to their listeners.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.ScenarioEditor.ScenarioPanels;
using BrivaTec.MisaRia.Common.Data;

namespace BrivaTec.MisaRia.ScenarioEditor.EditorPanels
{

public class ScenarioEditionPanel : MonoBehaviour
{
    public UnityEvent OnBack
    {
        get { return _onBack; }
    }

    public UnityEvent OnScenarioSave
    {
        get { return _onScenarioSave; }
    }

    public UnityEvent OnScenarioRefresh
    {
        get { return _onScenarioRefresh; }
    }

    [SerializeField]
    private ParameterPanel _parameterPanel = null;
    [SerializeField]
    private ActivityPanel _activityPanel = null;
    [SerializeField]
    private BeaconPanel _beaconPanel = null;
    [SerializeField]
    private ResourcePanel _resourcePanel = null;

    [Space]
    [SerializeField]
    private GameObject _loadingPanel = null;

    [SerializeField]
    private Button _backButton = null;
    [SerializeField]
    private TMP_Text _scenarioTitleText = null;
    [SerializeField]
    private Button _saveScenarioButton = null;
    [SerializeField]
    private Button _revertScenarioButton = null;

    [SerializeField]
    private Toggle _parameterPanelToggle = null;
    [SerializeField]
    private Toggle _activityPanelToggle = null;
    [SerializeField]
    private Toggle _beaconPanelToggle = null;
    [SerializeField]
    private Toggle _resourcePanelToggle = null;

    [Space]
    [SerializeField]
    private UnityEvent _onBack = new UnityEvent();
    [SerializeField]
    private UnityEvent _onScenarioSave = new UnityEvent();
    [SerializeField]
    private UnityEvent _onScenarioRefresh = new UnityEvent();

    /// <summary>
    /// Set by LoadScenario; ReadScenario dereferences it, so LoadScenario must run first.
    /// </summary>
    private Scenario _scenario;



    public void Initialize()
    {
        _backButton.onClick.AddListener(TryBack);
        _saveScenarioButton.onClick.AddListener(() => SaveScenario().Forget());
        _revertScenarioButton.onClick.AddListener(TryRefreshScenario);

        // Each listener acts only when its toggle turns on, because every Load method hides all
        // four panels before showing its own, so a toggle turning off needs no handling.
        _parameterPanelToggle.onValueChanged.AddListener(value =>
        {
            if (value)
            {
                LoadParameterPanel();
            }
        });

        _activityPanelToggle.onValueChanged.AddListener(value =>
        {
            if (value)
            {
                LoadActivityPanel();
            }
        });

        _beaconPanelToggle.onValueChanged.AddListener(value =>
        {
            if (value)
            {
                LoadBeaconPanel();
            }
        });

        _resourcePanelToggle.onValueChanged.AddListener(value =>
        {
            if (value)
            {
                LoadResourcePanel();
            }
        });

        _parameterPanel.Initialize();
        _activityPanel.Initialize();
        _beaconPanel.Initialize();
        _resourcePanel.Initialize();

        // Turning every toggle off and then the parameter toggle on makes its listener fire with
        // true even if it was already on in the scene, so the parameter panel starts as the only
        // visible one.
        _parameterPanelToggle.isOn = false;
        _activityPanelToggle.isOn = false;
        _beaconPanelToggle.isOn = false;
        _resourcePanelToggle.isOn = false;

        _parameterPanelToggle.isOn = true;
    }



    public void LoadScenario(Scenario scenario)
    {
        _scenario = scenario;

        _parameterPanel.LoadScenario(_scenario);
        _activityPanel.LoadScenario(_scenario);
        _beaconPanel.LoadScenario(_scenario);
    }



    public void ReadScenario()
    {
        _scenarioTitleText.text = _scenario.Title.Format();
        _scenarioTitleText.color = _scenario.GetColor();
        
        _parameterPanel.ReadScenario();
        _activityPanel.ReadScenario();
        _beaconPanel.ReadScenario();
    }



    /// <summary>
    /// Pushes UI edits from the three scenario-bound panels into the scenario they were loaded
    /// with; the resource panel is not written here.
    /// </summary>
    private void WriteScenario()
    {
        _parameterPanel.WriteScenario();
        _activityPanel.WriteScenario();
        _beaconPanel.WriteScenario();
    }



    private async UniTaskVoid SaveScenario()
    {
        // The overlay is shown before writing and hidden only after the save completes. An
        // exception from the save skips the remaining lines, so the overlay stays visible and no
        // save event fires.
        _loadingPanel.SetActive(true);
        WriteScenario();
        // The object persisted is the one held by CurrentSession, not the _scenario field that
        // WriteScenario filled.
        await ScenarioManager.SaveScenario(CurrentSession.Scenario);
        _loadingPanel.SetActive(false);
        _onScenarioSave.Invoke();
    }



    private void LoadParameterPanel()
    {
        UnloadAllPanels();
        _parameterPanel.gameObject.SetActive(true);
    }



    private void LoadActivityPanel()
    {
        UnloadAllPanels();
        _activityPanel.gameObject.SetActive(true);
    }



    private void LoadBeaconPanel()
    {
        UnloadAllPanels();
        _beaconPanel.gameObject.SetActive(true);
    }



    private void LoadResourcePanel()
    {
        UnloadAllPanels();
        _resourcePanel.gameObject.SetActive(true);
    }



    /// <summary>
    /// Hiding all four panels before one is shown keeps exactly one visible, whichever was open
    /// before.
    /// </summary>
    private void UnloadAllPanels()
    {
        _parameterPanel.gameObject.SetActive(false);
        _activityPanel.gameObject.SetActive(false);
        _beaconPanel.gameObject.SetActive(false);
        _resourcePanel.gameObject.SetActive(false);
    }



    /// <summary>
    /// The back event is raised only if the user confirms; nothing here writes or saves, so unsaved
    /// edits are not kept.
    /// </summary>
    private void TryBack()
    {
        ChoicePanel.Instance.Show(
            "Fermer le scénario",
            "Voulez-vous fermer le scénario et revenir à la liste ? Les modifications non-sauvegardées seront perdues.",
            _onBack.Invoke);
    }



    /// <summary>
    /// Raises the refresh event only on confirmation; reloading the scenario content is left to its
    /// listeners.
    /// </summary>
    private void TryRefreshScenario()
    {
        ChoicePanel.Instance.Show(
            "Réinitialiser le scénario",
            "Voulez-vous réinitialiser le contenu du scénario ? Les modifications non-sauvegardées seront perdues.",
            _onScenarioRefresh.Invoke);
    }
}

} // namespace BrivaTec.MisaRia.ScenarioEditor.EditorPanels
