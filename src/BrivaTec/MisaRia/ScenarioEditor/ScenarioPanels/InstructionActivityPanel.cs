/*
 * Edits one instruction activity in the scenario editor. ReadActivity copies the activity's title,
 * statement, enabled actions and menus into the general tab, and its tasks into a card list;
 * WriteActivity copies the fields back. On the tasks tab, AddTask builds a task of the dropdown's
 * type with default values, appends it to the activity and to the cards, and selects it. Selecting
 * a task first writes the previous task's panel back into that task, then loads, reads and shows
 * only the panel matching the new task's Type. Call Initialize once, then LoadActivity before
 * ReadActivity or WriteActivity.
 */
using Cysharp.Threading.Tasks;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.ScenarioEditor.Cards;
using BrivaTec.MisaRia.ScenarioEditor.Elements;
using BrivaTec.MisaRia.ScenarioEditor.TaskPanels;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.ScenarioEditor.ScenarioPanels
{
    public class InstructionActivityPanel : MonoBehaviour
    {
        #region Header Panel
        [SerializeField] private Button _backButton;
        [SerializeField] private TMP_Text _activityTitleText;
        #endregion

        #region Task Panels
        [Space]
        [SerializeField] private OpenResourceTaskPanel _openResourceTaskPanel;
        [SerializeField] private UpdateForestTaskPanel _updateForestTaskPanel;
        [SerializeField] private MarkTaskPanel _markTaskPanel;
        [SerializeField] private AddAreaTaskPanel _addAreaTaskPanel;
        [SerializeField] private AddEquipmentTaskPanel _addEquipmentTaskPanel;
        [SerializeField] private PlantTaskPanel _plantTaskPanel;
        #endregion

        #region General Tab
        [Space]
        [SerializeField] private TMP_InputField _titleField;
        [SerializeField] private TMP_InputField _statementField;
        [SerializeField] private TextToggleList _enabledActionsTextToggleList;
        [SerializeField] private TextToggleList _enabledMenusTextToggleList;
        #endregion

        #region Tasks Tab
        [Space]
        [SerializeField] private TMP_Dropdown _taskTypeDropdown;
        [SerializeField] private Button _addTaskButton;
        [SerializeField] private Button _upTaskButton;
        [SerializeField] private Button _downTaskButton;
        [SerializeField] private Button _removeTaskButton;
        [SerializeField] private Button _clearTasksButton;
        [SerializeField] private Button _unselectTasksButton;
        [Space]
        [SerializeField] private Transform _taskCardParent;
        [SerializeField] private GameObject _taskCardPrefab;
        #endregion

        [Space]
        [SerializeField] private UnityEvent _onBack;

        /// <summary>
        /// Set by LoadActivity; the task list behind every task button is this activity's Tasks.
        /// </summary>
        private InstructionActivity _activity;
        /// <summary>
        /// Null when no task is selected; edits in its panel reach the task only through
        /// WriteSelectedTask.
        /// </summary>
        private ITask _selectedTask;
        /// <summary>
        /// Built in Initialize with SelectTask as the card callback, so clicking a card goes
        /// through the same write-back-then-switch path as AddTask.
        /// </summary>
        private CardGroup<ITask> _taskCardGroup;

        public UnityEvent OnBack => _onBack;

        /// <summary>
        /// Must run before ReadActivity, because the card group used there is created here; of the
        /// task panels, only the mark and add-equipment panels are initialized here.
        /// </summary>
        public void Initialize()
        {
            _taskCardGroup = new CardGroup<ITask>(_taskCardParent, _taskCardPrefab, SelectTask, null, false);

            _backButton.onClick.AddListener(() => _onBack.Invoke());

            _taskTypeDropdown.SetEnumOptions<TaskType>();
            _addTaskButton.onClick.AddListener(AddTask);
            _upTaskButton.onClick.AddListener(UpSelectedTask);
            _downTaskButton.onClick.AddListener(DownSelectedTask);
            _removeTaskButton.onClick.AddListener(RemoveSelectedTask);
            _clearTasksButton.onClick.AddListener(TryClearTasks);
            _unselectTasksButton.onClick.AddListener(UnselectTasks);

            _markTaskPanel.Initialize();
            _addEquipmentTaskPanel.Initialize();
        }

        /// <summary>
        /// The cast throws InvalidCastException for any other IActivity; nothing is shown until
        /// ReadActivity is called.
        /// </summary>
        public void LoadActivity(IActivity activity)
        {
            _activity = (InstructionActivity)activity;
        }

        public void ReadActivity()
        {
            _activityTitleText.text = _activity.Title.Format();
            _activityTitleText.color = _activity.GetColor();

            _titleField.text = _activity.Title.Format();
            _statementField.text = _activity.Statement.Format();
            _enabledActionsTextToggleList.Read(_activity.EnabledActions);
            _enabledMenusTextToggleList.Read(_activity.EnabledMenus);

            // Clearing first keeps repeated reads from stacking duplicate cards.
            _taskCardGroup.ClearCards();
            foreach (var task in _activity.Tasks)
                _taskCardGroup.CreateCard(task);

            // Clears the selection and hides every task panel; the previous selection is written
            // back only if it is in this activity's task list, so a task from an earlier activity
            // is not touched.
            UnselectTasks();
        }

        /// <summary>
        /// The selected task's panel is written too, since its edits live only in the panel until
        /// then.
        /// </summary>
        public void WriteActivity()
        {
            _activity.Title = _titleField.text;
            _activity.Statement = _statementField.text;
            _activity.EnabledActions = _enabledActionsTextToggleList.Write<EnabledAction>();
            _activity.EnabledMenus = _enabledMenusTextToggleList.Write<EnabledMenu>();

            if (_selectedTask != null)
                WriteSelectedTask();
        }

        private void AddTask()
        {
            ITask task = null;
            switch (_taskTypeDropdown.GetEnumValue<TaskType>())
            {
                case TaskType.OpenResource:
                    List<Resource> resources;
                    // The resource list follows the session state: online resources when
                    // connected, local ones otherwise.
                    if (CurrentSession.IsConnected())
                        resources = ResourceManager.OnlineResources;
                    else
                        resources = ResourceManager.LocalResources;

                    int defaultResourceId;
                    string defaultResourceName;

                    // Defaults to the first resource; with an empty list the task gets id 0 and a
                    // placeholder name.
                    if (resources.Count > 0)
                    {
                        defaultResourceId = resources.First().Id;
                        defaultResourceName = resources.First().Title;
                    }
                    else
                    {
                        defaultResourceId = 0;
                        defaultResourceName = "Par défaut";
                    }

                    task = new OpenResourceTask()
                    {
                        Type = TaskType.OpenResource,
                        ResourceId = defaultResourceId,
                        ResourceName = defaultResourceName
                    };
                    break;
                case TaskType.UpdateForest:
                    task = new UpdateForestTask()
                    {
                        Type = TaskType.UpdateForest,
                        Duration = 0
                    };
                    break;
                case TaskType.Mark:
                    // New mark tasks start in all three zones with every numeric target at zero.
                    task = new MarkTask()
                    {
                        Type = TaskType.Mark,
                        MarkType = MarkType.Cut,
                        Zones = new List<Zone>() { Zone.Flat, Zone.Humid, Zone.Slope },
                        Stems = 0,
                        BasalArea = 0,
                        TotalVolume = 0,
                        AverageDiameter = 0
                    };
                    break;
                case TaskType.AddArea:
                    task = new AddAreaTask()
                    {
                        Type = TaskType.AddArea,
                        Size = Vector2.zero
                    };
                    break;
                case TaskType.AddEquipment:
                    task = new AddEquipmentTask()
                    {
                        Type = TaskType.AddEquipment,
                        EquipmentType = EquipmentType.Table,
                        Zones = new List<Zone>() { Zone.Flat, Zone.Humid, Zone.Slope },
                        Number = 0,
                        Size = Vector2.zero
                    };
                    break;
                case TaskType.Plant:
                    task = new PlantTask()
                    {
                        Type = TaskType.Plant,
                        TreeSpecies = new List<TreeSpecies>() { TreeSpecies.Alder, TreeSpecies.Hornbeam, TreeSpecies.Ash, TreeSpecies.Linden, TreeSpecies.Elm, TreeSpecies.Maple, TreeSpecies.Beech, TreeSpecies.Spruce, TreeSpecies.Oak },
                        Zones = new List<Zone>() { Zone.Flat, Zone.Humid, Zone.Slope },
                        Number = 0
                    };
                    break;
            }

            // A dropdown value with no case above leaves task null and adds nothing.
            if (task == null)
                return;

            // List, then card, then selection: SelectCard needs the card to exist, and SelectTask
            // saves the previous task before its panel is reused.
            _activity.Tasks.Add(task);
            _taskCardGroup.CreateCard(task);
            SelectTask(task);
        }

        /// <summary>
        /// The Contains check skips write-back for a task already removed from the list, as after
        /// RemoveSelectedTask or ClearTasks.
        /// </summary>
        private void SelectTask(ITask task)
        {
            if (_selectedTask != null && _activity.Tasks.Contains(_selectedTask))
                WriteSelectedTask();

            _selectedTask = task;

            if (_selectedTask != null)
            {
                // LoadTask gives the panel the task, ReadTask fills the panel from it, and only
                // then is the panel made visible.
                _taskCardGroup.SelectCard(_selectedTask);

                LoadSelectedTask();
                ReadSelectedTask();
                LoadSelectedTaskPanel();
            }
            else
                UnloadAllPanels();

            RefreshButtons();
        }

        /// <summary>
        /// SelectTask(null) saves and clears the selection, then the card highlight is removed.
        /// </summary>
        private void UnselectTasks()
        {
            SelectTask(null);
            _taskCardGroup.UnselectCards();
        }

        /// <summary>
        /// Hands the selected task to the panel for its Type; a Type with no case loads no panel.
        /// </summary>
        private void LoadSelectedTask()
        {
            switch (_selectedTask.Type)
            {
                case TaskType.OpenResource:
                    _openResourceTaskPanel.LoadTask(_selectedTask);
                    break;
                case TaskType.UpdateForest:
                    _updateForestTaskPanel.LoadTask(_selectedTask);
                    break;
                case TaskType.Mark:
                    _markTaskPanel.LoadTask(_selectedTask);
                    break;
                case TaskType.AddArea:
                    _addAreaTaskPanel.LoadTask(_selectedTask);
                    break;
                case TaskType.AddEquipment:
                    _addEquipmentTaskPanel.LoadTask(_selectedTask);
                    break;
                case TaskType.Plant:
                    _plantTaskPanel.LoadTask(_selectedTask);
                    break;
            }
        }

        private void ReadSelectedTask()
        {
            switch (_selectedTask.Type)
            {
                case TaskType.OpenResource:
                    _openResourceTaskPanel.ReadTask();
                    break;
                case TaskType.UpdateForest:
                    _updateForestTaskPanel.ReadTask();
                    break;
                case TaskType.Mark:
                    _markTaskPanel.ReadTask();
                    break;
                case TaskType.AddArea:
                    _addAreaTaskPanel.ReadTask();
                    break;
                case TaskType.AddEquipment:
                    _addEquipmentTaskPanel.ReadTask();
                    break;
                case TaskType.Plant:
                    _plantTaskPanel.ReadTask();
                    break;
            }
        }

        /// <summary>
        /// Each panel writes into the task it was loaded with; the card is then refreshed so its
        /// text matches the edited task.
        /// </summary>
        private void WriteSelectedTask()
        {
            switch (_selectedTask.Type)
            {
                case TaskType.OpenResource:
                    _openResourceTaskPanel.WriteTask();
                    break;
                case TaskType.UpdateForest:
                    _updateForestTaskPanel.WriteTask();
                    break;
                case TaskType.Mark:
                    _markTaskPanel.WriteTask();
                    break;
                case TaskType.AddArea:
                    _addAreaTaskPanel.WriteTask();
                    break;
                case TaskType.AddEquipment:
                    _addEquipmentTaskPanel.WriteTask();
                    break;
                case TaskType.Plant:
                    _plantTaskPanel.WriteTask();
                    break;
            }

            _taskCardGroup.ReadCardData(_selectedTask);
        }

        /// <summary>
        /// Swaps with the previous task. Example: [A, B, C] with B selected (index 1) becomes [B,
        /// A, C], and UpCard moves the card the same way. RefreshButtons disables this button at
        /// index 0.
        /// </summary>
        private void UpSelectedTask()
        {
            var index = _activity.Tasks.IndexOf(_selectedTask);

            _activity.Tasks[index] = _activity.Tasks[index - 1];
            _activity.Tasks[index - 1] = _selectedTask;

            _taskCardGroup.UpCard(_selectedTask);

            RefreshButtons();
        }

        /// <summary>
        /// Mirror of UpSelectedTask: swaps with the next task, and RefreshButtons disables it for
        /// the last task.
        /// </summary>
        private void DownSelectedTask()
        {
            var index = _activity.Tasks.IndexOf(_selectedTask);

            _activity.Tasks[index] = _activity.Tasks[index + 1];
            _activity.Tasks[index + 1] = _selectedTask;

            _taskCardGroup.DownCard(_selectedTask);

            RefreshButtons();
        }

        /// <summary>
        /// The task leaves the list before UnselectTasks, so its panel is not written back into it.
        /// </summary>
        private void RemoveSelectedTask()
        {
            _taskCardGroup.RemoveCard(_selectedTask);

            _activity.Tasks.Remove(_selectedTask);

            UnselectTasks();
        }

        /// <summary>
        /// Tasks are only cleared through the confirmation callback of the choice panel.
        /// </summary>
        private void TryClearTasks()
        {
            ChoicePanel.Instance.Show(
                "Nettoyer les tâches",
                "Voulez-vous supprimer toutes les tâches de cette consigne ? Cette opération est irréversible.",
                ClearTasks);
        }

        private void ClearTasks()
        {
            _taskCardGroup.ClearCards();
            _activity.Tasks.Clear();

            UnselectTasks();
        }

        /// <summary>
        /// Hides all panels first so at most one task panel is visible.
        /// </summary>
        private void LoadSelectedTaskPanel()
        {
            UnloadAllPanels();

            switch (_selectedTask.Type)
            {
                case TaskType.OpenResource:
                    _openResourceTaskPanel.gameObject.SetActive(true);
                    break;
                case TaskType.UpdateForest:
                    _updateForestTaskPanel.gameObject.SetActive(true);
                    break;
                case TaskType.Mark:
                    _markTaskPanel.gameObject.SetActive(true);
                    break;
                case TaskType.AddArea:
                    _addAreaTaskPanel.gameObject.SetActive(true);
                    break;
                case TaskType.AddEquipment:
                    _addEquipmentTaskPanel.gameObject.SetActive(true);
                    break;
                case TaskType.Plant:
                    _plantTaskPanel.gameObject.SetActive(true);
                    break;
            }
        }

        private void UnloadAllPanels()
        {
            _openResourceTaskPanel.gameObject.SetActive(false);
            _updateForestTaskPanel.gameObject.SetActive(false);
            _markTaskPanel.gameObject.SetActive(false);
            _addAreaTaskPanel.gameObject.SetActive(false);
            _addEquipmentTaskPanel.gameObject.SetActive(false);
            _plantTaskPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Example: with a single selected task, index 0 is both first and last, so up and down are
        /// disabled while remove stays enabled; clear depends only on the list having tasks.
        /// </summary>
        private void RefreshButtons()
        {
            var selected = _selectedTask != null;

            _upTaskButton.interactable = selected && _activity.Tasks.IndexOf(_selectedTask) != 0;
            _downTaskButton.interactable = selected && _activity.Tasks.IndexOf(_selectedTask) != _activity.Tasks.Count - 1;
            _removeTaskButton.interactable = selected;

            _clearTasksButton.interactable = !_activity.Tasks.IsNullOrEmpty();
        }
    }
}
