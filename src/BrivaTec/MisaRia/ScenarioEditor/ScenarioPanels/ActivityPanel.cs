/*
 * Edits the ordered list of activities in a scenario. A card list shows one card per activity, and
 * selecting a card hands that activity to one of four type-specific panels: information,
 * questionnaire, instruction or event. LoadScenario stores the scenario's list, ReadScenario
 * rebuilds the cards from it, and WriteScenario copies the open activity's widget values back into
 * its object. _activities and the cards stay in the same order because every add, move, remove and
 * clear is applied to both. _selectedActivity decides which type panel is filled and shown and
 * which buttons are enabled, and Initialize must run first because it builds the card group the
 * other methods use.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.ScenarioEditor.Cards;

namespace BrivaTec.MisaRia.ScenarioEditor.ScenarioPanels
{
    public class ActivityPanel : MonoBehaviour
    {
        [SerializeField] private GameObject _activityCardPanel;
        [SerializeField] private InformationActivityPanel _informationActivityPanel;
        [SerializeField] private QuestionnaireActivityPanel _questionnaireActivityPanel;
        [SerializeField] private InstructionActivityPanel _instructionActivityPanel;
        [SerializeField] private EventActivityPanel _eventActivityPanel;
        [Space]
        [SerializeField] private TMP_Dropdown _activityTypeDropdown;
        [SerializeField] private Button _addActivityButton;
        [SerializeField] private Button _openActivityButton;
        [SerializeField] private Button _upActivityButton;
        [SerializeField] private Button _downActivityButton;
        [SerializeField] private Button _removeActivityButton;
        [SerializeField] private Button _clearActivitiesButton;
        [SerializeField] private Button _unselectActivitiesButton;
        [Space]
        [SerializeField] private Transform _activityCardParent;
        [SerializeField] private GameObject _activityCardPrefab;

        /// <summary>
        /// Activities in scenario order. The card order mirrors it, and RefreshButtons checks the
        /// selected index against it.
        /// </summary>
        private List<IActivity> _activities = new List<IActivity>();
        /// <summary>
        /// Null means nothing is selected. RefreshButtons disables the open, move and remove
        /// buttons in that case.
        /// </summary>
        private IActivity _selectedActivity = null;
        private CardGroup<IActivity> _activityCardGroup;

        public void Initialize()
        {
            // The card group gets SelectActivity as its selection callback, plus a second callback
            // that ignores the card argument and opens the selected activity's panel.
            _activityCardGroup = new CardGroup<IActivity>(_activityCardParent, _activityCardPrefab, SelectActivity, _ => LoadSelectedActivityPanel(), false);

            // Each type panel's back action returns to the card list, which also saves the open
            // activity's edits (see LoadActivityCardPanel).
            _informationActivityPanel.OnBack.AddListener(LoadActivityCardPanel);
            _questionnaireActivityPanel.OnBack.AddListener(LoadActivityCardPanel);
            _instructionActivityPanel.OnBack.AddListener(LoadActivityCardPanel);
            _eventActivityPanel.OnBack.AddListener(LoadActivityCardPanel);

            // The options come from the ActivityType enum, so AddActivity reads the choice back
            // with GetEnumValue.
            _activityTypeDropdown.SetEnumOptions<ActivityType>();

            _addActivityButton.onClick.AddListener(AddActivity);
            _openActivityButton.onClick.AddListener(LoadSelectedActivityPanel);
            _upActivityButton.onClick.AddListener(UpSelectedActivity);
            _downActivityButton.onClick.AddListener(DownSelectedActivity);
            _removeActivityButton.onClick.AddListener(RemoveSelectedActivity);
            _clearActivitiesButton.onClick.AddListener(TryClearActivities);
            _unselectActivitiesButton.onClick.AddListener(UnselectActivities);

            _informationActivityPanel.Initialize();
            _questionnaireActivityPanel.Initialize();
            _instructionActivityPanel.Initialize();
            _eventActivityPanel.Initialize();

            // Nothing is selected yet, so this only hides the type panels and shows the card list.
            LoadActivityCardPanel();
        }

        /// <summary>
        /// Only stores the scenario's list; no cards change until ReadScenario runs, so
        /// LoadScenario must be called first.
        /// </summary>
        public void LoadScenario(Scenario scenario)
        {
            _activities = scenario.Activities;
        }

        /// <summary>
        /// Builds one card per activity in list order, then shows the card list and clears the
        /// selection. LoadActivityCardPanel runs before the selection is cleared, so its Contains
        /// check skips a selection left over from an earlier scenario instead of writing it back.
        /// </summary>
        public void ReadScenario()
        {
            _activityCardGroup.ClearCards();

            foreach (IActivity activity in _activities)
            {
                _activityCardGroup.CreateCard(activity);
            }

            LoadActivityCardPanel();
            UnselectActivities();
        }

        /// <summary>
        /// Only the selected activity's fields are held in widgets. Adds, moves and removals were
        /// already applied to _activities.
        /// </summary>
        public void WriteScenario()
        {
            if (_selectedActivity != null)
            {
                WriteSelectedActivity();
            }
        }

        private void AddActivity()
        {
            IActivity activity = null;
            // New activities get placeholder values. A dropdown value that matches no case leaves
            // activity null.
            switch (_activityTypeDropdown.GetEnumValue<ActivityType>())
            {
                case ActivityType.Information:
                    activity = new InformationActivity
                    {
                        Type = ActivityType.Information,
                        Title = "Nouveau",
                        Text = "Vide",
                        Image = "Vide",
                        Resource = "Vide",
                    };
                    break;
                case ActivityType.Questionnaire:
                    activity = new QuestionnaireActivity
                    {
                        Type = ActivityType.Questionnaire,
                        Title = "Nouveau",
                        Timer = new Timer
                        {
                            Minutes = 0,
                            Seconds = 0,
                        },
                        Tries = 0,
                        CompletionRate = 0f,
                        Questions = new List<IQuestion>(),
                    };
                    break;
                // Instruction activities start with all the listed actions and menus enabled and
                // no tasks.
                case ActivityType.Instruction: activity = new InstructionActivity
                    {
                        Type = ActivityType.Instruction,
                        Title = "Nouveau",
                        Statement = "Vide",
                        EnabledActions = new List<EnabledAction> { EnabledAction.MultipleSelect, EnabledAction.CutMark, EnabledAction.LogMark, EnabledAction.FutureMark, EnabledAction.ZoneMark, EnabledAction.UpdateForest, EnabledAction.Cut, EnabledAction.LineMeasure, EnabledAction.CircleMeasure, EnabledAction.AddEquipment, EnabledAction.SinglePlant, EnabledAction.LinePlant, EnabledAction.BouquetPlan, EnabledAction.AddArea, },
                        EnabledMenus = new List<EnabledMenu> { EnabledMenu.Inventory, EnabledMenu.Mark, EnabledMenu.HistogramAndIBP, EnabledMenu.Filters, },
                        Tasks = new List<ITask>(),
                    };
                    break;
                case ActivityType.Event:
                    // Event activities start with the all-trees and all-shrubs cuts in use,
                    // covering three zones, with full 0 to 1 ranges, a 0.5 cut rate and empty
                    // per-species maps.
                    activity = new EventActivity
                    {
                        Type = ActivityType.Event,
                        Title = "Nouveau",
                        Statement = "Vide",
                        UseCutForAllTrees = true,
                        CutForAllTrees = new TreeCut
                        {
                            Zones = new List<Zone> { Zone.Flat, Zone.Humid, Zone.Slope },
                            AgeRange = new Vector2(0, 1),
                            DiameterRange = new Vector2(0, 1),
                            SizeRange = new Vector2(0, 1),
                            DeerProtectionChoice = DeerProtectionChoice.Everything,
                            CutRate = 0.5f,
                        },
                        CutForEachTree = new Dictionary<TreeSpecies, TreeCut>(),

                        UseCutForAllShrubs = true,
                        CutForAllShrubs = new ShrubCut
                        {
                            Zones = new List<Zone> { Zone.Flat, Zone.Humid, Zone.Slope },
                            CutRate = 0.5f,
                        },
                        CutForEachShrub = new Dictionary<ShrubSpecies, ShrubCut>(),
                    };
                    break;
            }

            if (activity == null)
            {
                return;
            }

            // The list entry and the card are appended together so both keep the same order. The
            // new activity is then selected, filled into its type panel and opened.
            _activities.Add(activity);
            _activityCardGroup.CreateCard(activity);

            SelectActivity(activity);
            LoadSelectedActivityPanel();
        }

        /// <summary>
        /// Passing null clears the field and only refreshes the buttons. Otherwise the card is
        /// highlighted, and the type panel receives the activity (LoadSelectedActivity) before its
        /// widgets are filled from it (ReadSelectedActivity), in that order.
        /// </summary>
        private void SelectActivity(IActivity activity)
        {
            _selectedActivity = activity;

            if (_selectedActivity != null)
            {
                _activityCardGroup.SelectCard(_selectedActivity);
                LoadSelectedActivity();
                ReadSelectedActivity();
            }

            RefreshButtons();
        }

        private void UnselectActivities()
        {
            // SelectActivity(null) does not touch the cards, so the highlight is cleared
            // separately.
            SelectActivity(null);
            _activityCardGroup.UnselectCards();
        }

        /// <summary>
        /// Load, Read and Write each dispatch on Type to the matching panel. A type without a case
        /// does nothing.
        /// </summary>
        private void LoadSelectedActivity()
        {
            switch (_selectedActivity.Type)
            {
                case ActivityType.Information: _informationActivityPanel.LoadActivity(_selectedActivity); break;
                case ActivityType.Questionnaire: _questionnaireActivityPanel.LoadActivity(_selectedActivity); break;
                case ActivityType.Instruction: _instructionActivityPanel.LoadActivity(_selectedActivity); break;
                case ActivityType.Event: _eventActivityPanel.LoadActivity(_selectedActivity); break;
            }
        }

        /// <summary>
        /// Copies the activity's values into that panel's widgets.
        /// </summary>
        private void ReadSelectedActivity()
        {
            switch (_selectedActivity.Type)
            {
                case ActivityType.Information: _informationActivityPanel.ReadActivity(); break;
                case ActivityType.Questionnaire: _questionnaireActivityPanel.ReadActivity(); break;
                case ActivityType.Instruction: _instructionActivityPanel.ReadActivity(); break;
                case ActivityType.Event: _eventActivityPanel.ReadActivity(); break;
            }
        }

        /// <summary>
        /// Copies the panel's widgets back into the activity. LoadActivityCardPanel and
        /// WriteScenario call this.
        /// </summary>
        private void WriteSelectedActivity()
        {
            switch (_selectedActivity.Type)
            {
                case ActivityType.Information: _informationActivityPanel.WriteActivity(); break;
                case ActivityType.Questionnaire: _questionnaireActivityPanel.WriteActivity(); break;
                case ActivityType.Instruction: _instructionActivityPanel.WriteActivity(); break;
                case ActivityType.Event: _eventActivityPanel.WriteActivity(); break;
            }
        }

        private void UpSelectedActivity()
        {
            // Swaps with the previous entry; for example, index 2 trades places with index 1. The
            // up button is disabled at index 0, so index - 1 stays in range whenever the button
            // can be clicked.
            int index = _activities.IndexOf(_selectedActivity);
            _activities[index] = _activities[index - 1];
            _activities[index - 1] = _selectedActivity;

            // The card moves by the same step so both orders match. Buttons are refreshed because
            // the new index may now be first or last.
            _activityCardGroup.UpCard(_selectedActivity);

            RefreshButtons();
        }

        private void DownSelectedActivity()
        {
            // Mirrors UpSelectedActivity using index + 1. The down button is disabled on the last
            // entry.
            int index = _activities.IndexOf(_selectedActivity);
            _activities[index] = _activities[index + 1];
            _activities[index + 1] = _selectedActivity;

            _activityCardGroup.DownCard(_selectedActivity);

            RefreshButtons();
        }

        private void RemoveSelectedActivity()
        {
            // The card and the list entry are removed before the selection is cleared, so
            // RefreshButtons sees the shorter list.
            _activityCardGroup.RemoveCard(_selectedActivity);

            _activities.Remove(_selectedActivity);

            UnselectActivities();
        }

        /// <summary>
        /// Asks for confirmation first; ClearActivities is only passed to the choice panel as a
        /// callback.
        /// </summary>
        private void TryClearActivities()
        {
            ChoicePanel.Instance.Show("Nettoyer les activités", "Voulez-vous supprimer toutes les activités de ce scénario ? Cette opération est irréversible.", ClearActivities, null);
        }

        private void ClearActivities()
        {
            // Empties the cards and the list. The cleared selection then disables the
            // selection-dependent buttons, and the empty list disables the clear button.
            _activityCardGroup.ClearCards();

            _activities.Clear();

            UnselectActivities();
        }

        /// <summary>
        /// Before leaving an activity's panel, its widget values are written back and its card is
        /// refreshed from it. The Contains check skips an activity that is no longer in the list,
        /// such as one left over from a previous scenario.
        /// </summary>
        private void LoadActivityCardPanel()
        {
            if (_selectedActivity != null && _activities.Contains(_selectedActivity))
            {
                WriteSelectedActivity();
                _activityCardGroup.ReadCardData(_selectedActivity);
            }

            UnloadAllPanels();

            _activityCardPanel.SetActive(true);
        }

        /// <summary>
        /// Hides everything, then shows only the panel that matches the selected activity's type.
        /// It does not reload the widgets, because SelectActivity already filled them.
        /// </summary>
        private void LoadSelectedActivityPanel()
        {
            UnloadAllPanels();

            switch (_selectedActivity.Type)
            {
                case ActivityType.Information: _informationActivityPanel.gameObject.SetActive(true); break;
                case ActivityType.Questionnaire: _questionnaireActivityPanel.gameObject.SetActive(true); break;
                case ActivityType.Instruction: _instructionActivityPanel.gameObject.SetActive(true); break;
                case ActivityType.Event: _eventActivityPanel.gameObject.SetActive(true); break;
            }
        }

        /// <summary>
        /// All five views are hidden so that callers can show exactly one.
        /// </summary>
        private void UnloadAllPanels()
        {
            _activityCardPanel.SetActive(false);
            _informationActivityPanel.gameObject.SetActive(false);
            _questionnaireActivityPanel.gameObject.SetActive(false);
            _instructionActivityPanel.gameObject.SetActive(false);
            _eventActivityPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Up is off for the first entry and down for the last. For example, with three activities
        /// and the third selected, IndexOf gives 2 == Count - 1, so down is disabled; with one
        /// activity both are off. Clear only needs a non-empty list, whatever the selection.
        /// </summary>
        private void RefreshButtons()
        {
            bool isActivitySelected = _selectedActivity != null;
            _openActivityButton.interactable = isActivitySelected;
            _upActivityButton.interactable = isActivitySelected && _activities.IndexOf(_selectedActivity) != 0;
            _downActivityButton.interactable = isActivitySelected && _activities.IndexOf(_selectedActivity) != _activities.Count - 1;
            _removeActivityButton.interactable = isActivitySelected;
            _clearActivitiesButton.interactable = !_activities.IsNullOrEmpty();
        }
    }
}
