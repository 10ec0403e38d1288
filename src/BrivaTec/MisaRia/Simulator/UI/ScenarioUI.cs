/*
 * Builds and refreshes the scenario menu from the current session. Initialize reads the scenario
 * introduction and creates one activity entry per recognised activity, giving each a range of step
 * indices. UpdateUIs restyles entries and rows from the saved current step and picks the top bar
 * text. Step numbering starts at 2, since UpdateUIs treats steps below 2 as the introduction.
 * UpdateUIs runs at the end of Initialize and whenever the object is enabled. It needs a save on
 * the session; without one it logs an error and changes nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BrivaTec.Framework.Core.ClassExtension;
using TMPro;
using BrivaTec.MisaRia.Simulator.Session;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;

namespace BrivaTec.MisaRia.Simulator.UI
{
    public class ScenarioUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text _topBarScenarioActivityText;
        [SerializeField] private TMP_Text _contextText;
        [SerializeField] private TMP_Text _jobSituationText;

        [SerializeField] private ScenarioActivityUI _scenarioActivityUIPrefab;
        [SerializeField] private Transform _scenarioActivityUIParent;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private GameObject _activitiesHeader;
        private ScrollRectSnapper _scrollRectSnapper;

        /// <summary>
        /// Both lists mirror the created objects. The content rows of all activities are kept in
        /// one flat list.
        /// </summary>
        private List<ScenarioActivityUI> _activityUIs = new List<ScenarioActivityUI>();
        private List<ScenarioActivityContentUI> _activityContentUIs = new List<ScenarioActivityContentUI>();

        /// <summary>
        /// May run before Initialize, in which case the lists are empty and only the top bar text
        /// is set.
        /// </summary>
        void OnEnable()
        {
            UpdateUIs();
        }

        public void Initialize()
        {
            var scenario = Session.CurrentSession.Scenario;

            _contextText.text = scenario.Introduction.Context;
            _jobSituationText.text = scenario.Introduction.JobSituation;

            // Destroys earlier entries and forgets them, so re-initializing does not duplicate the
            // list.
            _scenarioActivityUIParent.DestroyAllChildren();
            _activityUIs.Clear();
            _activityContentUIs.Clear();

            // The first activity starts at step 2, after the introduction steps.
            var currentStepIndex = 2;

            // Activities of any other type get no entry and consume no steps.
            foreach (var activity in scenario.Activities)
            {
                if (activity is InformationActivity informationActivity)
                {
                    var scenarioActivityUI = Instantiate(_scenarioActivityUIPrefab, _scenarioActivityUIParent);
                    // Information and event activities take one step, so they await validation as
                    // soon as they are reached.
                    scenarioActivityUI.Initialize("Information", informationActivity.Title, informationActivity.Text, currentStepIndex, 1);
                    _activityUIs.Add(scenarioActivityUI);

                    currentStepIndex++;
                }
                else if (activity is QuestionnaireActivity questionnaireActivity)
                {
                    var scenarioActivityUI = Instantiate(_scenarioActivityUIPrefab, _scenarioActivityUIParent);
                    // Uses one opening step, one step per question and one closing validation
                    // step. Starting at 2 with three questions: opening step 2, questions at 3, 4
                    // and 5, validation at 6, and the next activity starts at 7.
                    scenarioActivityUI.Initialize("Questionnaire", questionnaireActivity.Title, $"Nombre d'essais : {questionnaireActivity.Tries}\nMinuteur : {questionnaireActivity.Timer.Minutes} minutes et {questionnaireActivity.Timer.Seconds} secondes", currentStepIndex, questionnaireActivity.Questions.Count + 2);
                    _activityUIs.Add(scenarioActivityUI);

                    currentStepIndex++;

                    foreach (var question in questionnaireActivity.Questions)
                    {
                        var scenarioActivityContentUI = scenarioActivityUI.InstantiateContentUI();
                        scenarioActivityContentUI.Initialize("Question", question.Statement, currentStepIndex, "À répondre", "Répondue");
                        _activityContentUIs.Add(scenarioActivityContentUI);

                        currentStepIndex++;
                    }

                    // Skips the closing validation step counted in the duration.
                    currentStepIndex++;
                }
                else if (activity is InstructionActivity instructionActivity)
                {
                    var scenarioActivityUI = Instantiate(_scenarioActivityUIPrefab, _scenarioActivityUIParent);
                    // Uses the same numbering as questionnaires, with tasks in place of questions.
                    scenarioActivityUI.Initialize("Consigne", instructionActivity.Title, instructionActivity.Statement, currentStepIndex, instructionActivity.Tasks.Count + 2);
                    _activityUIs.Add(scenarioActivityUI);

                    currentStepIndex++;

                    foreach (var task in instructionActivity.Tasks)
                    {
                        var scenarioActivityContentUI = scenarioActivityUI.InstantiateContentUI();
                        scenarioActivityContentUI.Initialize("Tâche", task.GetStatement(), currentStepIndex, "À réaliser", "Réalisée");
                        _activityContentUIs.Add(scenarioActivityContentUI);

                        currentStepIndex++;
                    }

                    currentStepIndex++;
                }
                else if (activity is EventActivity eventActivity)
                {
                    var scenarioActivityUI = Instantiate(_scenarioActivityUIPrefab, _scenarioActivityUIParent);
                    scenarioActivityUI.Initialize("Évènement", eventActivity.Title, eventActivity.Statement, currentStepIndex, 1);
                    _activityUIs.Add(scenarioActivityUI);

                    currentStepIndex++;
                }
            }

            // The header is hidden when no activity produced an entry.
            if (_activitiesHeader != null)
                _activitiesHeader.SetActive(_activityUIs.Count > 0);

            UpdateUIs();
        }

        public void UpdateUIs()
        {
            if (_scrollRectSnapper == null)
                _scrollRectSnapper = _scrollRect.GetComponent<ScrollRectSnapper>();

            if (Session.CurrentSession.Save == null)
            {
                Debug.LogError("No save data in the current session. Cannot update the scenario menu.");
                return;
            }

            var currentStepIndex = Session.CurrentSession.Save.ScenarioCurrentStep;

            // Kept as the default when the step matches no row or entry, such as after the last
            // activity.
            _topBarScenarioActivityText.text = "Scénario terminé";

            if (currentStepIndex < 2)
            {
                _topBarScenarioActivityText.text = "Introduction du scénario";
            }

            // Row steps lie strictly between their activity's first and last steps, so a row match
            // and an activity match never fall on the same step.
            foreach (var scenarioActivityContentUI in _activityContentUIs)
            {
                scenarioActivityContentUI.UpdateStatus(currentStepIndex);

                if (currentStepIndex == scenarioActivityContentUI.StepIndex)
                {
                    _topBarScenarioActivityText.text = scenarioActivityContentUI.TopBarContent;
                }
            }

            foreach (var scenarioActivityUI in _activityUIs)
            {
                scenarioActivityUI.UpdateStatus(currentStepIndex);

                // For a one-step activity, the first and last steps coincide, and this branch
                // wins, so the title shows without the validation prefix.
                if (currentStepIndex == scenarioActivityUI.StartStepIndex)
                {
                    _topBarScenarioActivityText.text = scenarioActivityUI.TopBarContent;
                }
                else if (currentStepIndex == scenarioActivityUI.StartStepIndex + scenarioActivityUI.StepDuration - 1)
                {
                    _topBarScenarioActivityText.text = "Validation : " + scenarioActivityUI.TopBarContent;
                }
            }

            // Refreshed last, after entries have been shown or hidden, so the snapper works on the
            // final layout.
            _scrollRectSnapper.Refresh();
        }
    }
}
