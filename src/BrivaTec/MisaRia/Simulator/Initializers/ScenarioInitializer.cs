/*
 * Builds and starts a scenario from the current session. LoadScenario resolves the question panel
 * and pop-up managers and hides the progress button. It then fills ScenarioPlayer's step list: two
 * introduction pop-ups, the steps for each activity in order, and a final pop-up. Next it starts
 * the player, resuming at the saved step if there is one, and finally initializes the scenario UI.
 * Validating a step calls FinishScenarioStep, which writes the next step index into the save and
 * may start an autosave.
 */
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Scenarios;
using BrivaTec.MisaRia.Simulator.Session;
using BrivaTec.MisaRia.Simulator.UI;
using System;
using Cysharp.Threading.Tasks;
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Utilities;
using UnityEngine;
using UnityEngine.UI;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Trees;
using TMPro;
using InstructionActivity = BrivaTec.MisaRia.Common.Data.InstructionActivity;
using QuestionnaireActivity = BrivaTec.MisaRia.Common.Data.QuestionnaireActivity;
using Random = UnityEngine.Random;

namespace BrivaTec.MisaRia.Simulator.Initializers
{
    public class ScenarioInitializer : MonoBehaviour
    {
        #region Serialized Fields

        [SerializeField] private ScenarioPlayer _scenarioPlayer;
        [SerializeField] private ScenarioUI _scenarioUI;
        [SerializeField] private Button _scenarioProgressButton;
        [SerializeField] private TMP_Text _scenarioProgressLabel;

        [Space]
        [SerializeField] private TreeManager _treeManager;
        [SerializeField] private ForestEntityManager _shrubForestEntityManager;

        #endregion Serialized Fields

        #region Private Fields and Properties

        private QuestionPanelManager _questionPanelManager;
        private PopUpManager _popUpManager;

        #endregion Private Fields and Properties

        #region Public Methods

        public void LoadScenario()
        {
            _questionPanelManager = DependencyService.GetService<QuestionPanelManager>();
            _popUpManager = DependencyService.GetService<PopUpManager>();

            // The button and label are passed to the questionnaire validation steps and the
            // instruction end steps built below.
            _scenarioProgressButton.gameObject.SetActive(false);

            BuildScenarioPlayer();

            StartScenarioPlayer();

            // The UI is initialized after the player has started.
            _scenarioUI.Initialize();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Configure le player du scénario en lui ajoutant des étapes.
        /// </summary>
        private void BuildScenarioPlayer()
        {
            // Saved progress is stored as an index into this list, so changing the order or number
            // of steps built here shifts where older saves resume.
            Scenario scenario = CurrentSession.Scenario;

            // The two introduction steps always take positions 0 and 1.
            PopUpScenarioStep introductionContextStep = new PopUpScenarioStep("Contexte", scenario.Introduction.Context, true);
            _scenarioPlayer.ScenarioStepList.Add(introductionContextStep);

            PopUpScenarioStep introductionJobSituationStep = new PopUpScenarioStep("Situation métier", scenario.Introduction.JobSituation, true);
            _scenarioPlayer.ScenarioStepList.Add(introductionJobSituationStep);

            //Activities
            foreach (IActivity activity in scenario.Activities)
            {
                // An activity that matches none of the four types adds no step.
                if (activity is InformationActivity informationActivity) //Information
                {
                    PopUpScenarioStep activityInformationStep = new PopUpScenarioStep(informationActivity.Title, informationActivity.Text, true);
                    _scenarioPlayer.ScenarioStepList.Add(activityInformationStep);
                }
                else if (activity is QuestionnaireActivity questionnaireActivity) //Questionnaire
                {
                    // With 3 tries and a 2:30 timer, the text gives 3 errors and 2 minutes and 30
                    // seconds.
                    string introText = string.Format("Veuillez répondre à toutes les questions qui vont vous être posées. Vous avez le droit à {0} erreurs. Temps disponible : {1} minutes et {2} secondes.", questionnaireActivity.Tries, questionnaireActivity.Timer.Minutes, questionnaireActivity.Timer.Seconds);
                    PopUpScenarioStep activityQuestionnaireStepIntro = new PopUpScenarioStep(questionnaireActivity.Title, introText, false);
                    _scenarioPlayer.ScenarioStepList.Add(activityQuestionnaireStepIntro);

                    //for each question in the list, add a scenario step
                    for (int i = 0; i < questionnaireActivity.Questions.Count; i++)
                    {
                        // Count is read before the Add, so each question step receives its own
                        // position in the list; with five steps already added, this one gets 5.
                        QuestionScenarioStep questionStep = new QuestionScenarioStep(_scenarioPlayer.ScenarioStepList.Count, questionnaireActivity.Questions[i]);
                        // The first question starts the timer and the last one stops it, so a
                        // single question does both. With no questions, the intro is followed
                        // directly by the validation button step.
                        if (i == 0)
                        {
                            questionStep.MakeTimerStartOnStepStart(questionnaireActivity.Timer);
                        }
                        if (i == questionnaireActivity.Questions.Count - 1)
                        {
                            questionStep.MakeTimerStopOnStepValidate();
                        }
                        _scenarioPlayer.ScenarioStepList.Add(questionStep);
                    }
                    // Each questionnaire ends with a button step that validates the answers.
                    ScenarioButtonScenarioStep validateQuestionnaireStep = new ScenarioButtonScenarioStep(_scenarioProgressButton, _scenarioProgressLabel, "Valider les réponses au questionnaire");
                    _scenarioPlayer.ScenarioStepList.Add(validateQuestionnaireStep);
                }
                else if (activity is InstructionActivity instructionActivity) //Instructions
                {
                    // Each instruction activity becomes a start step, one step per task, and an
                    // end step.
                    InstructionStartScenarioStep instructionStep = new InstructionStartScenarioStep(instructionActivity);
                    _scenarioPlayer.ScenarioStepList.Add(instructionStep);

                    foreach (ITask task in instructionActivity.Tasks)
                    {
                        TaskScenarioStep taskStep = new TaskScenarioStep(task);
                        _scenarioPlayer.ScenarioStepList.Add(taskStep);
                    }

                    InstructionEndScenarioStep instructionEndStep = new InstructionEndScenarioStep(_scenarioProgressButton, _scenarioProgressLabel, instructionActivity);
                    _scenarioPlayer.ScenarioStepList.Add(instructionEndStep);
                }
                else if (activity is EventActivity eventActivity) //Events
                {
                    // Event steps receive the tree and shrub managers.
                    EventScenarioStep eventScenarioStep = new EventScenarioStep(eventActivity, _treeManager, _shrubForestEntityManager);
                    _scenarioPlayer.ScenarioStepList.Add(eventScenarioStep);
                }
            }

            // The closing pop-up is always the last step.
            PopUpScenarioStep endStep = new PopUpScenarioStep("Fin", "Fin du scénario", false);
            _scenarioPlayer.ScenarioStepList.Add(endStep);

            // The handler is attached only after the list is complete.
            _scenarioPlayer.OnStepValidate += FinishScenarioStep;
            Debug.Log($"Scenario initialized with {_scenarioPlayer.ScenarioStepList.Count} steps.");
        }

        /// <summary>
        /// Démarre le player du scénario, à l'étape sauvegardée s'il y en a une.
        /// </summary>
        private void StartScenarioPlayer()
        {
            // A saved value above 0 resumes at that list index; 0 starts from the beginning. After
            // step 4 is validated the save holds 5, so playback resumes at step 5.
            if (CurrentSession.Save.ScenarioCurrentStep > 0) //Check if we should start from a specified step.
            {
                Debug.Log($"Loaded {CurrentSession.Save.ScenarioCurrentStep} scenario steps.");
                _scenarioPlayer.PlayStep(CurrentSession.Save.ScenarioCurrentStep);
            }
            else
            {
                _scenarioPlayer.StartScenario();
            }

            // The questionnaire timer is restored whenever saved seconds remain, separately from
            // the step choice.
            if (CurrentSession.Save.ScenarioQuestionnaireTimerSeconds > 0)
            {
                _questionPanelManager.StartTimer(CurrentSession.Save.ScenarioQuestionnaireTimerSeconds);
            }
        }

        private void FinishScenarioStep(int index)
        {
            // Stores index + 1 so that a resumed session starts after the step that was just
            // validated.
            CurrentSession.Save.ScenarioCurrentStep = index + 1;
            //do not autosave without user interaction
            if (Saves.SaveManager.PrepareAutoSave)
            {
                // AutoSave is not awaited. The flag is cleared right away, so a later validation
                // autosaves only if PrepareAutoSave is set again.
                Saves.SaveManager.AutoSave().Forget(); //fire and forget
                Saves.SaveManager.PrepareAutoSave = false;
            }
            Debug.Log($"Finished scenario step {index}.");
            // The UI is refreshed after each validated step.
            _scenarioUI.UpdateUIs();
        }
        #endregion Private Methods
    }
}
