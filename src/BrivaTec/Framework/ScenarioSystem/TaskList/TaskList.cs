/*
 * Drives the task list UI for a scenario player. Init loads the scenario's spreadsheet, builds a
 * row for each listed step and hooks the step events. OnStepStart fills the current, previous and
 * next task panels with text, image or video. OnStepValidate marks the row done and scrolls the
 * list, and the player's step callback updates the progress percentage. A finish listener shows
 * the end pop-up, and Update refreshes the elapsed-time text about once a second.
 */
using System.Collections.Generic;
using System.IO;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

namespace BrivaTec.Framework.ScenarioSystem.TaskList
{
    public class TaskList : SerializedMonoBehaviour
    {
        [SerializeField]
        private IScenarioPlayer _scenarioPlayer;

        [SerializeField]
        private TaskElement _taskPrefab;

        [SerializeField]
        private GameObject _taskSeparator;

        [SerializeField]
        private Transform _taskParent;

        [SerializeField]
        private TaskElement _previousTask;

        [SerializeField]
        private TaskElement _currentTask;

        [SerializeField]
        private TaskElement _nextTask;

        [SerializeField]
        private Image _currentTaskImage;

        [SerializeField]
        private VideoPlayer _currentTaskVideoPlayer;
        
        [SerializeField]
        private TMP_Text _scenarioText;

        [SerializeField]
        private TMP_Text _timerText;

        [SerializeField]
        private Image _percentageImage;

        [SerializeField]
        private TMP_Text _percentageText;

        /// <summary>
        /// Marks steps and sheet rows that are kept out of the list. A sheet row of prefix plus ID
        /// still supplies that step's content to the current-task panel.
        /// </summary>
        [SerializeField]
        private string _stepIgnorePrefix;

        [SerializeField] private RectTransform _layoutRoot = null;

        [SerializeField] private ScrollRect _taskListScroll = null;
        
        [SerializeField] private ScrollRect _currentTaskScroll = null;
        
        [SerializeField] private GameObject _endPopUp;
        
        /// <summary>
        //If you want to ignore a step, start it's name with '#' in your tasklist file and in your scenario 
        /// </summary>

        public ITaskListDataProvider TaskListDataProvider { get; private set; } = null;
        
        /// <summary>
        /// Holds only the rows actually created, so its count can be lower than the number of
        /// steps.
        /// </summary>
        private List<TaskElement> _taskElementList = new List<TaskElement>();

        private float _startTime = 0;
        private float _lastUpdateTime = 0;

        /// <summary>
        /// Counts OnStepValidate calls from listed steps and drives the list scroll position.
        /// </summary>
        private int _validatesStepCounter = 0;

        void Start()
        {

        }

        void SetCurrentTaskImage(Sprite sprite)
        {
            // A null sprite hides the image. Either way the layout is rebuilt at once so the panel
            // resizes.
            if (sprite == null)
            {
                _currentTaskImage.gameObject.SetActive(false);
            }
            else
            {
                _currentTaskImage.sprite = sprite;
                _currentTaskImage.gameObject.SetActive(true);
            }
            
            LayoutRebuilder.ForceRebuildLayoutImmediate(_layoutRoot);
        }

        public void PlayCurrentTaskVideo(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                _currentTaskVideoPlayer.gameObject.SetActive(false);
            }
            else
            {
                _currentTaskVideoPlayer.gameObject.SetActive(true);
                // VideoPlayer needs a URL, so the relative or absolute path is turned into a file
                // URL.
                _currentTaskVideoPlayer.url = "file:///" + Path.GetFullPath(url);

                // Play waits for prepareCompleted, because the clip is loaded asynchronously after
                // Prepare.
                _currentTaskVideoPlayer.prepareCompleted += (source) =>
                {
                    _currentTaskVideoPlayer.Play();
                };
                
                _currentTaskVideoPlayer.Prepare();
            }
            
            LayoutRebuilder.ForceRebuildLayoutImmediate(_layoutRoot);
        }

        public void Init(IScenarioPlayer scenarioPlayer)
        {
            _scenarioPlayer = scenarioPlayer;

            _scenarioPlayer.OnStepValidate += UpdatePercentage;

            // The workbook path is StreamingAssets/Scenarios/<scenario ID>.xlsx. The provider
            // reads it here, and a missing file makes its constructor throw.
            TaskListDataProvider = new ExcelTaskListDataProvider(Application.streamingAssetsPath + "/Scenarios/" + _scenarioPlayer.ID + ".xlsx");

            var stepList = _scenarioPlayer.ScenarioStepList;

            // Rows from an earlier Init are destroyed. Destroy takes effect at the end of the
            // frame, not immediately.
            foreach (Transform task in _taskParent)
            {
                Destroy(task.gameObject);
            }

            _taskElementList.Clear();
            // step tracks the index in stepList and is incremented on every path, so each hook
            // knows its own step's index.
            int step = 0;
            foreach (var currentStep in stepList)
            {
                try
                {
                    // Steps whose ID starts with the prefix get no row and no OnStepStart hook at
                    // all.
                    if (currentStep.ID.StartsWith(_stepIgnorePrefix))
                    {
                        step++;
                        continue;
                    }
                }
                catch (System.NullReferenceException e)
                {
                    Debug.Log(e);
                }

                string elementText = "";

                bool isIgnored = false;

                // Lookup order: the plain ID gives a listed row. Failing that, prefix plus ID
                // gives an unlisted step that can still update the current panel. With neither,
                // the step is logged and skipped.
                if (!TaskListDataProvider.TaskDataDictionary.ContainsKey(currentStep.ID))
                {
                    if (!TaskListDataProvider.TaskDataDictionary.ContainsKey(_stepIgnorePrefix + currentStep.ID))
                    {
                        Debug.LogError("Can't find step ID in TaskListProvider : " + currentStep.ID);
                        step++;
                        continue;
                    }
                    else
                    {
                        isIgnored = true;
                    }
                }

                elementText = TaskListDataProvider.TaskDataDictionary[(isIgnored ? _stepIgnorePrefix : "") + currentStep.ID].text;
                var image = TaskListDataProvider.TaskDataDictionary[(isIgnored ? _stepIgnorePrefix : "") + currentStep.ID]
                    .image;
                
                var videoURL = TaskListDataProvider.TaskDataDictionary[(isIgnored ? _stepIgnorePrefix : "") + currentStep.ID].videoURL;

                if (_currentTask)
                {
                    // stepRef copies the index because the lambda would otherwise capture step
                    // itself and see its final value.
                    int stepRef = step;
                    _currentTask.SetState(TaskState.NotDone);

                    if (currentStep.OnStepStart == null)
                    {
                        currentStep.OnStepStart = new UnityEvent();
                    }
                    
                    currentStep.OnStepStart.AddListener(() =>
                    {
                        _currentTask.SetText(elementText);
                        SetCurrentTaskImage(image);
                        PlayCurrentTaskVideo(videoURL);

                        //Previous task
                        if (_previousTask && stepRef > 0)
                        {
                            _previousTask.gameObject.SetActive(true);
                            // Walks back past steps whose plain ID is not in the sheet, stopping
                            // at index 0. For example, at step 3 with step 2 missing, step 1's
                            // text is shown. If index 0 is also missing, the old text stays.
                            int previousStepRef = stepRef - 1;
                            while (!TaskListDataProvider.TaskDataDictionary.ContainsKey(
                                       stepList[previousStepRef].ID)
                                   && previousStepRef > 0)
                                previousStepRef--;

                            if (TaskListDataProvider.TaskDataDictionary.ContainsKey(stepList[previousStepRef].ID))
                            {
                                _previousTask.SetText(TaskListDataProvider.TaskDataDictionary[
                                    stepList[previousStepRef].ID].text);
                            }
                        }
                        else if (_previousTask)
                        {
                            _previousTask.gameObject.SetActive(false);
                        }

                        //Next task
                        if (_nextTask && stepRef < stepList.Count - 1)
                        {
                            _nextTask.gameObject.SetActive(true);
                            // Walks forward past steps that are missing from the sheet or share
                            // the current text, stopping at the last step. Consecutive steps with
                            // the same text therefore do not show that text as next.
                            int stepNumRef = stepRef + 1;
                            while ((!TaskListDataProvider.TaskDataDictionary.ContainsKey(
                                        stepList[stepNumRef].ID) ||
                                    TaskListDataProvider.TaskDataDictionary[stepList[stepNumRef].ID].text ==
                                    elementText)
                                   && stepNumRef < stepList.Count - 1)
                                stepNumRef++;

                            if (TaskListDataProvider.TaskDataDictionary.ContainsKey(stepList[stepNumRef].ID))
                            {
                                _nextTask.SetText(
                                    TaskListDataProvider.TaskDataDictionary[stepList[stepNumRef].ID].text);
                            }
                        }
                        else if (_nextTask)
                        {
                            _nextTask.gameObject.SetActive(false);
                        }

                        // The layout rebuild runs 0.1 s later through Invoke, which finds the
                        // method by name.
                        Invoke(nameof(Rebuild3Task), 0.1f);
                    });
                }

                // Steps found only with the prefix advance the index without a row, keeping the
                // index in line with stepList for the hooks above.
                if (isIgnored)
                {
                    step++;
                }
                else
                {
                    TaskElement taskElement = Instantiate(_taskPrefab, _taskParent);
                    taskElement.SetText(elementText);
                    taskElement.SetState(TaskState.NotDone);
                    // The row shows the media marker when the step has either an image or a video.
                    taskElement.SetTaskHasImage(image != null || !string.IsNullOrEmpty(videoURL));

                    _taskElementList.Add(taskElement);

                    if (_taskSeparator)
                    {
                        Instantiate(_taskSeparator, _taskParent);
                    }

                    // Each time the step validates, its row is marked succeeded and the list is
                    // scrolled.
                    currentStep.OnStepValidate.AddListener(() => { taskElement.SetState(TaskState.Succeeded); });
                    currentStep.OnStepValidate.AddListener(UpdateScroll);
                    step++;
                }
            }

            if (_currentTask)
            {
                _scenarioPlayer.OnScenarioFinish.AddListener(() => { _currentTask.SetState(TaskState.Succeeded); });
            }
            
            
            //End
            _scenarioPlayer.OnScenarioFinish.AddListener(() =>
            {
                _endPopUp.SetActive(true);
                // The end image is optional. StreamingAssets/Scenarios/Images/<ID>.png is loaded
                // into the pop-up's EndImage child only when the file exists.
                var finalPath = Application.streamingAssetsPath + "/Scenarios/Images/" + scenarioPlayer.ID + ".png";

                if(File.Exists(finalPath))
                {
                    Texture2D myTexture2D = new Texture2D(50, 50);

                    myTexture2D.LoadImage(File.ReadAllBytes(finalPath));
                    
                    _endPopUp.transform.Find("EndImage").GetComponent<Image>().sprite = Sprite.Create(myTexture2D, new Rect(0, 0, myTexture2D.width, myTexture2D.height), new Vector2(0, 0));
                }
            });
            
            // Init resets the timer, the progress display and both scroll views; a normalized
            // position of 1 is the top.
            _startTime = Time.time;
            _timerText.text = "00:00";

            _percentageText.text = "0%";
            _percentageImage.fillAmount = 0;

            _lastUpdateTime = 0;

            _validatesStepCounter = 0;
            _taskListScroll.verticalNormalizedPosition = 1;
            _currentTaskScroll.verticalNormalizedPosition = 1;
        }

        void Rebuild3Task()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(_layoutRoot);
        }
        
        void UpdatePercentage(int stepIndex)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(_layoutRoot);
            // Progress counts every step in the player, listed or not. For example, index 4 of 20
            // steps gives 0.25.
            float value = (stepIndex + 1f) / _scenarioPlayer.ScenarioStepList.Count;

            string percentText = "";

            // The formats differ only in zero padding: 0.05 prints 5%, 0.25 prints 25% and 1
            // prints 100%.
            if (value < 0.1f)
            {
                percentText = (value * 100).ToString("0") + "%";
            }
            else if (value < 1)
            {
                percentText = (value * 100).ToString("00") + "%";
            }
            else
            {
                percentText = (value * 100).ToString("000") + "%";
            }
            
            _percentageText.text = percentText;
            _percentageImage.fillAmount = value;
        }

        void UpdateScroll()
        {
            _validatesStepCounter += 1;
            // Moves the list down one row per validation. With 10 rows, the first validation gives
            // 1 - 2/10 = 0.8.
            _taskListScroll.verticalNormalizedPosition = 1 - (_validatesStepCounter + 1f) / _taskElementList.Count;
        }

        void Update()
        {
            // Refreshes at most once per second. The format shows the minutes and seconds fields
            // of the time elapsed since Init.
            if (Time.time - _lastUpdateTime > 1f)
            {
                System.TimeSpan t = System.TimeSpan.FromSeconds(Time.time - _startTime);
                _timerText.text = t.ToString(@"mm\:ss");
                _lastUpdateTime = Time.time;
            }
        }

        /// <summary>
        /// Hides the current task image and rebuilds the layout, as SetCurrentTaskImage does for a
        /// null sprite.
        /// </summary>
        public void DeactivateImage()
        {
            _currentTaskImage.gameObject.SetActive(false);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_layoutRoot);
        }

    }
}
