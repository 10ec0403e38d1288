/*
 * Plays scenarios through the UI of a TestPlayer driven by text commands (`click`, `type`, `show`,
 * `wait`, `key`, `point`, `double`, `scene`), then checks the pop-ups, question panels, top bar,
 * scenario panel and save files. Most tests build a scenario from Default.json's activities with
 * NewGame, which writes it under a new title and starts it from the main menu. Texts pulls the
 * quoted texts out of `show` output so that a panel can be compared with a list of strings. Seen
 * and SeenTrunks turn world points into `point` commands for what the main camera sees. The last
 * test drives a ScenarioPlayer directly with logging Step stubs to check its step order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.ScenarioSystem;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.Equipments;
using BrivaTec.MisaRia.Simulator.Interactions;
using BrivaTec.MisaRia.Simulator.Interactions.UI;
using BrivaTec.MisaRia.Simulator.Session;
using BrivaTec.MisaRia.Simulator.Trees;
using BrivaTec.MisaRia.Simulator.UI;
using MisaRia.Player;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using Tree = BrivaTec.MisaRia.Simulator.Trees.Tree;

namespace MisaRia.Tests
{
    public class ScenarioPlaybackTests
    {
        /// <summary>
        /// Canvas path prefixes for the commands; those that end in a slash are joined directly to
        /// a child path, and TopBar is used whole.
        /// </summary>
        private const string PopUps = "Canvas/PopUps/";
        private const string Questions = "Canvas/QuestionPanels/";
        private const string Action = "Canvas/PrincipalMenu/Menu/Action/";
        private const string Main = "Canvas/MainMenu/";
        private const string TopBar = "Canvas/TopBarScenarioActivityText";

        [Fact]
        public void IntroPopUpsShowInOrderAndTheScenarioPanelListsTheActivitiesWithTheirStates()
        {
            // The Simulator scene is loaded directly, without a session made from the menus.
            using var player = new TestPlayer("Simulator");

            var seen = new List<string>();
            // The texts are read before each click, so seen holds the title and body of each of
            // the four pop-ups, eight strings in all.
            foreach (var button in new[] { "Information/Next", "Information/Next", "Information/Next", "Notification/Understood" })
            {
                seen.AddRange(Texts(player, PopUps));
                player.Run($"click {PopUps}{button}");
            }
            Assert.Equal(new[]
            {
                "Contexte", "Vous êtes technicien forestier sur une parcelle de montagne d'un hectare.",
                "Situation métier", "Le propriétaire vous demande un état des lieux de la parcelle et un premier martelage.",
                "La parcelle", "La parcelle compte des peuplements feuillus et résineux, des zones humides et des pentes.",
                "Martelage et aménagement", "Réalisez les tâches suivantes sur la parcelle."
            }, seen);
            Assert.Empty(Texts(player, PopUps));

            // The first task is already done, so the panel shows it as realised while the update
            // task is still to do.
            player.Run("click Canvas/PrincipalMenu/Buttons/Scenario");
            Assert.Equal(new[]
            {
                "Information : La parcelle", "Activité validée", "La parcelle compte des peuplements feuillus et résineux, des zones humides et des pentes.",
                "Consigne : Martelage et aménagement", "Activité en cours", "Réalisez les tâches suivantes sur la parcelle.",
                "Ouvrir la ressource pédagogique nommée ''Guide de martelage''.", "Réalisée",
                "Avancer dans le temps de 5 années.", "À réaliser",
                "Vous êtes technicien forestier sur une parcelle de montagne d'un hectare.",
                "Le propriétaire vous demande un état des lieux de la parcelle et un premier martelage."
            }, Texts(player, "Canvas/PrincipalMenu/Menu/Scenario"));

            // Initialized again on a scenario of its information alone, the panel keeps no entry of the former one.
            CurrentSession.Scenario.Activities.RemoveRange(1, CurrentSession.Scenario.Activities.Count - 1);
            Object.FindObjectOfType<ScenarioUI>().Initialize();
            // With only the already validated information left, the top bar's first text is the
            // finished label.
            Assert.Equal("Scénario terminé", Texts(player, TopBar)[0]);
        }

        [Fact]
        public void AnInformationShowsItsPopUpAndAQuestionnaireAsksEachQuestionAndKeepsTheAnswersInTheSave()
        {
            using var player = new TestPlayer("LoginMenu");
            // Only the Information and Questionnaire activities are kept; the scenario's other
            // fields still come from Default.json.
            NewGame(player, "Quiz", Activity("Information"), Activity("Questionnaire"));
            // These two Next clicks pass the context and situation pop-ups, so the next pop-up
            // shown is the information activity's.
            player.Run($"click {PopUps}Information/Next");
            player.Run($"click {PopUps}Information/Next");

            Assert.Equal(new[] { "La parcelle", "La parcelle compte des peuplements feuillus et résineux, des zones humides et des pentes." }, Texts(player, PopUps));
            player.Run($"click {PopUps}Information/Next");
            Assert.Equal(new[] { "Connaissances", "Veuillez répondre à toutes les questions qui vont vous être posées. Vous avez le droit à 2 erreurs. Temps disponible : 5 minutes et 0 secondes." },
                Texts(player, PopUps));
            player.Run($"click {PopUps}Notification/Understood");

            const string multi = Questions + "MultiAnswerQuestionPanel/";
            Assert.Equal(new[] { "Quelles essences sont des feuillus ?", "Hêtre", "Chêne", "Épicéa", "Temps restant : 04:59" }, Texts(player, Questions));
            // No answer is selected yet, so the submit button starts out disabled.
            Assert.Contains("SubmitButton [button: not interactable]", player.Run($"show {multi}SubmitButton"));
            // Toggles 0 and 1 are the first two answers listed, Hêtre and Chêne, the two answers
            // saved under key 4.
            player.Run($"click {multi}AnswerElementParent/AnswerElement(Clone)[0]/SelectedToggle");
            player.Run($"click {multi}AnswerElementParent/AnswerElement(Clone)[1]/SelectedToggle");
            player.Run($"click {multi}SubmitButton");
            // Two seconds pass before the next panel is read, so its timer is below 04:59; the
            // pattern allows 04:50 to 04:57.
            player.Run("wait 2");

            var numerical = Texts(player, Questions);
            Assert.Equal("À quelle hauteur mesure-t-on le diamètre d'un arbre (en cm) ?", numerical[0]);
            Assert.Matches("^Temps restant : 04:5[0-7]$", numerical[1]);
            player.Run($"type {Questions}NumericalQuestionPanel/AnswerInputField 130");
            player.Run($"click {Questions}NumericalQuestionPanel/SubmitButton");
            Assert.Equal("Comment appelle-t-on la surface des sections des troncs à 1,30 m ?", Texts(player, Questions)[0]);
            player.Run($"type {Questions}FreeQuestionPanel/AnswerInputField surface terrière");
            player.Run($"click {Questions}FreeQuestionPanel/SubmitButton");

            Assert.Empty(Texts(player, Questions));
            Assert.Equal(new[] { "Valider les réponses au questionnaire" }, Texts(player, "Canvas/ScenarioProgressButton"));
            player.Run("click Canvas/ScenarioProgressButton");
            // The automatic save file takes the scenario title and save number in its folder name.
            var save = JObject.Parse(File.ReadAllText("Data/Saves/Auto_Quiz_1/Save.json"));
            // Answers are keyed by step index. With two intro pop-ups and the information first,
            // the notification is step 3 and the questions are steps 4 to 6.
            Assert.Equal("{\"4\":[\"Hêtre\",\"Chêne\"],\"5\":[\"130\"],\"6\":[\"surface terrière\"]}", save["ScenarioQuestionnaireAnswers"].ToString(Newtonsoft.Json.Formatting.None));
            // Step 7 is the validation, so after it the save stands at step 8, the end pop-up
            // shown next.
            Assert.Equal(8, (int)save["ScenarioCurrentStep"]);
            Assert.Equal(new[] { "Fin", "Fin du scénario" }, Texts(player, PopUps));
        }

        [Fact]
        public void AQuestionThatFollowsOneOfItsKindShowsItsPanelEmptyAndAPausedTimerHolds()
        {
            using var player = new TestPlayer("LoginMenu");
            var questionnaire = Activity("Questionnaire");
            var questions = (JArray)questionnaire["Questions"];
            // Each question is cloned right after itself, giving q0, q0, q1, q1, q2, q2. Each
            // panel type is therefore shown twice in a row.
            questions.Insert(1, questions[0].DeepClone());
            questions.Insert(3, questions[2].DeepClone());
            questions.Insert(5, questions[4].DeepClone());
            // Without an information activity, the questions here take steps 3 to 8 instead of 4
            // to 6.
            NewGame(player, "Suite", questionnaire);
            player.Run($"click {PopUps}Information/Next");
            player.Run($"click {PopUps}Information/Next");
            player.Run($"click {PopUps}Notification/Understood");

            var timer = DependencyService.GetService<QuestionPanelManager>();
            // While paused, two seconds of waiting leave the remaining time at 04:59.
            timer.PauseTimer();
            player.Run("wait 2");
            Assert.Equal("Temps restant : 04:59", Texts(player, Questions).Last());
            timer.ResumeTimer();

            const string multi = Questions + "MultiAnswerQuestionPanel/";
            player.Run($"click {multi}AnswerElementParent/AnswerElement(Clone)[0]/SelectedToggle");
            player.Run($"click {multi}SubmitButton");
            // The repeated question reuses the same panel; its selection is cleared, so submit is
            // disabled until a toggle is picked again.
            Assert.Equal("Quelles essences sont des feuillus ?", Texts(player, Questions)[0]);
            Assert.Contains("SubmitButton [button: not interactable]", player.Run($"show {multi}SubmitButton"));
            player.Run($"click {multi}AnswerElementParent/AnswerElement(Clone)[1]/SelectedToggle");
            player.Run($"click {multi}SubmitButton");

            const string numerical = Questions + "NumericalQuestionPanel/";
            player.Run($"type {numerical}AnswerInputField 130");
            player.Run($"click {numerical}SubmitButton");
            // After a submit the input field is emptied even though the next question uses the
            // same panel.
            Assert.Contains("AnswerInputField [input: \"\"]", player.Run($"show {numerical}"));
            Assert.Contains("SubmitButton [button: not interactable]", player.Run($"show {numerical}SubmitButton"));
            player.Run($"type {numerical}AnswerInputField 120");
            player.Run($"click {numerical}SubmitButton");

            const string free = Questions + "FreeQuestionPanel/";
            player.Run($"type {free}AnswerInputField Surface terrière");
            player.Run($"click {free}SubmitButton");
            Assert.Contains("AnswerInputField [input: \"\"]", player.Run($"show {free}"));
            Assert.Contains("SubmitButton [button: not interactable]", player.Run($"show {free}SubmitButton"));
            player.Run($"type {free}AnswerInputField G");
            player.Run($"click {free}SubmitButton");

            // Each submitted answer is stored on its own step key, with the case of the typed text
            // kept.
            Assert.Equal("{\"3\":[\"Hêtre\"],\"4\":[\"Chêne\"],\"5\":[\"130\"],\"6\":[\"120\"],\"7\":[\"Surface terrière\"],\"8\":[\"G\"]}",
                JObject.FromObject(CurrentSession.Save.ScenarioQuestionnaireAnswers).ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public void AnInstructionRestrictsTheToolsAndEachTaskIsValidatedWhenTheUserDoesIt()
        {
            using var player = new TestPlayer("TestNewEden");
            // Default.json is edited in place before the Simulator scene is loaded, so the scene
            // reads the instruction without FutureMark and HistogramAndIBP.
            var scenario = JObject.Parse(File.ReadAllText("Data/Scenarios/Default.json"));
            var instruction = scenario["Activities"].First(a => (string)a["Type"] == "Instruction");
            instruction["EnabledActions"].First(a => (string)a == "FutureMark").Remove();
            instruction["EnabledMenus"].First(m => (string)m == "HistogramAndIBP").Remove();
            File.WriteAllText("Data/Scenarios/Default.json", scenario.ToString());
            SceneManager.LoadScene("Simulator");
            // The short wait lets the newly loaded scene start before its ScenarioPlayer is looked
            // up.
            player.Run("wait 0.1");
            var validated = new List<string>();
            // Each task step records its validator's type name when it validates. A task that
            // validated twice would appear twice in the list checked at the end.
            foreach (var task in Object.FindObjectOfType<ScenarioPlayer>().ScenarioStepList.OfType<BrivaTec.MisaRia.Simulator.Scenarios.TaskScenarioStep>())
            {
                task.OnStepValidate.AddListener(() => validated.Add(task.StepValidator.GetType().Name));
            }
            // Three Next clicks pass the two intro pop-ups and the information pop-up, which
            // leaves the instruction's notification on screen.
            for (int i = 0; i < 3; i++)
            {
                player.Run($"click {PopUps}Information/Next");
            }
            // The action and menu removed from the instruction's lists are shown off and disabled.
            Assert.Contains("MarkForFuture [toggle: off, not interactable]", player.Run("show Canvas/ActionMenu"));
            Assert.Contains("HistoIBP [toggle: off, not interactable]", player.Run("show Canvas/PrincipalMenu/Buttons"));
            player.Run($"click {PopUps}Notification/Understood");

            // The resource task is done at once; updating the forest by more years than asked does the next.
            Assert.Equal("Tâche : Avancer dans le temps de 5 années.", Texts(player, TopBar)[0]);
            // Six years is more than the five the task asks for, and it still validates the task.
            player.Run("type Canvas/Timeline/UpdateField 6");
            player.Run("click Canvas/Timeline/UpdateButton");
            Assert.Equal("Tâche : Marquer pour coupe 5 arbres parmi des zones de type plate.", Texts(player, TopBar)[0]);

            // The key presses come before the trunk points are computed, because Seen projects
            // through the main camera as it is when ToList runs.
            player.Run("key RightArrow 25");
            player.Run("click Canvas/ActionMenu/MarkForCut");
            // Only trees of the LowLand zone are used, since the task asks for flat zones. Five
            // visible trunks give the five marks asked.
            var marks = SeenTrunks(Object.FindObjectOfType<TreeManager>().TreeList.Where(t => t.TreeData.TreeZone == EdenTypeTools.LAND_TAG.LowLand)).Take(5).ToList();
            foreach (var command in marks)
            {
                player.Run(command);
            }
            Assert.Equal("Tâche : Ajouter un cloisonnement de 20 x 40 m.", Texts(player, TopBar)[0]);
            // This marks a tree that is already marked; the final list shows MarkValidator only
            // once.
            player.Run(marks[0]);

            player.Run("click Canvas/ActionMenu/AreaCreation");
            // An area of 25 x 45 m is larger than the 20 x 40 m asked, and it validates the task.
            player.Run($"type {Action}AreaCreation/WidthInputField 25");
            player.Run($"type {Action}AreaCreation/HeightInputField 45");
            player.Run($"click {Action}AreaCreation/ValidateButton");
            Assert.Equal("Tâche : Ajouter 1 équipement de type Table de pique-nique parmi des zones de type plate.", Texts(player, TopBar)[0]);

            // A fence is not a picnic table.
            Assert.Single(Object.FindObjectOfType<ForestEquipmentManager>().GetEquipmentsOfType(InternalEquipmentType.Fence));
            Assert.Equal("Tâche : Ajouter 1 équipement de type Table de pique-nique parmi des zones de type plate.", Texts(player, TopBar)[0]);
            var terrain = Object.FindObjectOfType<Terrain>();
            var zones = DependencyService.GetService<IZoneProvider>();
            // Candidate points form a 30 x 30 grid on x and z, where c = 31 gives (1, 0, 1). Each
            // point is lifted to the terrain height and kept only in LowLand zones. A point is
            // kept only if the camera ray hits the terrain collider within 0.3 of it.
            var flatGround = Seen(Enumerable.Range(0, 30 * 30).Select(c => new Vector3(c % 30, 0f, c / 30)).Select(p => p + Vector3.up * terrain.SampleHeight(p))
                .Where(p => zones.CalculateZone(p) == EdenTypeTools.LAND_TAG.LowLand), (p, hit) => hit.collider is TerrainCollider && (hit.point - p).magnitude < 0.3f).ToList();
            player.Run("click Canvas/ActionMenu/EquipmentCreation");
            // The first flat point visible from the camera places the picnic table.
            player.Run(flatGround[0]);
            player.Run($"click {Action}EquipmentCreation/ValidateButton");
            Assert.Equal("Tâche : Planter 3 essences parmi des essences de type chêne, hêtre parmi des zones de type plate.", Texts(player, TopBar)[0]);

            player.Run("click Canvas/ActionMenu/PlantSingle");
            player.Run($"click {Action}SinglePlant/Species/Beech");
            // Three other flat points, after the first five, each get one beech planting.
            foreach (var command in flatGround.Skip(5).Take(3))
            {
                player.Run(command);
                player.Run($"click {Action}SinglePlant/ValidateButton");
            }
            Assert.Equal("Validation : Consigne : Martelage et aménagement", Texts(player, TopBar)[0]);

            Assert.Equal(new[] { "Valider les tâches de la consigne" }, Texts(player, "Canvas/ScenarioProgressButton"));
            player.Run("click Canvas/ScenarioProgressButton");
            // Once the instruction is validated, no action or menu is disabled any more.
            Assert.DoesNotContain("not interactable", player.Run("show Canvas/ActionMenu") + player.Run("show Canvas/PrincipalMenu/Buttons"));
            // After the validation the save points at step 11, the questionnaire's notification,
            // whose title is checked next.
            Assert.Equal(11, (int)JObject.Parse(File.ReadAllText("Data/Saves/Auto_Default_1/Save.json"))["ScenarioCurrentStep"]);
            Assert.Equal("Connaissances", Texts(player, PopUps)[0]);

            // Each task is validated once: neither marking a marked tree again nor another update validates its task again.
            player.Run("click Canvas/Timeline/UpdateButton");
            Assert.Equal(new[] { "OpenResourceValidator", "UpdateForestValidator", "MarkValidator", "AddAreaValidator", "AddEquipmentValidator", "PlantValidator" }, validated);
        }

        [Fact]
        public void AnEventCutsTheTreesAndShrubsThatItsRulesSayAndUpdatesTheForest()
        {
            using var player = new TestPlayer("LoginMenu");
            NewGame(player, "Tempete", Activity("Event"));
            // The trees in these diameter, height and age ranges are collected before the event is
            // played, along with the shrub count and the date.
            var ruled = Object.FindObjectOfType<TreeManager>().TreeList.Select(t => t.TreeData).Where(t => t.DiameterAt130 >= 0.3f && t.DiameterAt130 <= 2f && t.Height <= 60f && t.Age <= 300).Select(t => t.Id).ToList();
            int shrubs = EdenInterface.GroupSize(EdenParcelManager.ShrubGroup()), date = EdenParcelManager.Date();
            player.Run($"click {PopUps}Information/Next");
            player.Run($"click {PopUps}Information/Next");

            var popUp = Texts(player, PopUps);
            Assert.Equal("Tempête", popUp[0]);
            // The `show` output prints line breaks as a backslash followed by n, so the expected
            // text has an escaped backslash.
            Assert.StartsWith("Une tempête traverse la parcelle.\\n\\nDurée de l'évènement : 1 ans.", popUp[1]);
            // 10 % of the trees and 20 % of the shrubs that the rules take are cut, then the forest grows a year.
            var standing = Object.FindObjectOfType<TreeManager>().TreeList.Select(t => t.TreeData.Id).ToHashSet();
            // For 25 ruled trees, (int)(0.9 * 25) = 22 remain, so 3 are cut.
            int cutTrees = ruled.Count - (int)(0.9f * ruled.Count);
            Assert.Equal(cutTrees, ruled.Count(id => !standing.Contains(id)));
            // With 12 shrubs before, at most (int)(0.8 * 12) = 9 may remain.
            Assert.InRange(EdenInterface.GroupSize(EdenParcelManager.ShrubGroup()), 0, shrubs - (shrubs - (int)(0.8f * shrubs)));
            Assert.Equal(date + 1, EdenParcelManager.Date());
            Assert.Equal(new[] { "1 ans" }, Texts(player, "Canvas/Timeline/PlotAgeText"));
            player.Run($"click {PopUps}Information/Next");
            player.Run("click Canvas/PrincipalMenu/Buttons/Information");
            player.Run("click Canvas/PrincipalMenu/Menu/Information/InformationPanelToggles/Mark");
            // The information panel's cut-mark count equals the number of trees the event cut.
            Assert.Contains($"TotalCutMarkCountText [text: \"{cutTrees}\"]", player.Run("show Canvas/PrincipalMenu/Menu/Information/Mark"));
        }

        [Fact]
        public void TheStepIsSavedAndTheMainMenuResumesASaveAtItsStepUntilTheEnd()
        {
            using var player = new TestPlayer("LoginMenu");
            var instruction = Activity("Instruction");
            // The only task asks for cut marks in flat zones with an average diameter of 0.3. Its
            // stem, basal area and volume targets are 0.
            instruction["Tasks"] = JArray.Parse("[{ 'Type': 'Mark', 'MarkType': 'Cut', 'Zones': ['Flat'], 'MarkValidation': 'AverageDiameter', 'Stems': 0, 'BasalArea': 0.0, 'TotalVolume': 0.0, 'AverageDiameter': 0.3 }]");
            NewGame(player, "Suivi", instruction, Activity("Event"));
            player.Run($"click {PopUps}Information/Next");
            player.Run($"click {PopUps}Information/Next");
            player.Run($"click {PopUps}Notification/Understood");
            // After the two intro pop-ups and the notification, the mark task is step 3.
            Assert.Equal(3, CurrentSession.Save.ScenarioCurrentStep);

            // One big tree of the flat zone gives the average diameter asked.
            player.Run("key RightArrow 25");
            player.Run("click Canvas/ActionMenu/MarkForCut");
            // The diameter range is 0.3 up to but not including 0.6, so one marked tree reaches
            // the average asked.
            var bigFlatTrees = Object.FindObjectOfType<TreeManager>().TreeList.Where(t => t.TreeData.TreeZone == EdenTypeTools.LAND_TAG.LowLand && t.TreeData.DiameterAt130 is >= 0.3f and < 0.6f);
            player.Run(SeenTrunks(bigFlatTrees).First());
            Assert.Equal("Validation : Consigne : Martelage et aménagement", Texts(player, TopBar)[0]);
            player.Run("click Canvas/ScenarioProgressButton");
            // The validation is step 4, so after it the save stands at step 5, the event.
            Assert.Equal(5, (int)JObject.Parse(File.ReadAllText("Data/Saves/Auto_Suivi_1/Save.json"))["ScenarioCurrentStep"]);

            player.Run("key Escape");
            player.Run("click Canvas/PauseMenu/PauseMenuPanel/MainMenuButton");
            ChooseScenario(player, "Suivi");
            // Only the one automatic save is listed for this scenario.
            Assert.Equal(new[] { "Sauvegarde automatique n°1" }, Texts(player, $"{Main}SaveListUI").Where(t => t.StartsWith("Sauvegarde")));
            player.Run($"double {Main}SaveListUI/SaveDataToggleParent/SaveDataToggle(Clone)");

            Assert.Equal("Simulator", player.Run("scene"));
            Assert.Contains("[Log] Loaded 5 scenario steps.", player.Logs);
            // Resuming the save starts at its step, so the event pop-up comes first and the
            // instruction is not played again.
            Assert.Equal("Tempête", Texts(player, PopUps)[0]);
            player.Run($"click {PopUps}Information/Next");
            Assert.Equal(new[] { "Fin", "Fin du scénario" }, Texts(player, PopUps));
            player.Run($"click {PopUps}Notification/Understood");
            // After the end pop-up the step is 7, one past the last step.
            Assert.Equal(7, CurrentSession.Save.ScenarioCurrentStep);
            Assert.Equal("Scénario terminé", Texts(player, TopBar)[0]);
        }

        [Fact]
        public void TheScenarioPlayerPlaysEachStepOnceInOrderFromAnyIndexToTheEnd()
        {
            var log = new List<string>();
            (ScenarioPlayer, Step[]) Play(int from)
            {
                var scenario = new GameObject("ScenarioPlayer").AddComponent<ScenarioPlayer>();
                var steps = new[] { new Step("A", log), new Step("B", log) { ValidatesAtStart = true }, new Step("C", log) };
                scenario.ScenarioStepList.AddRange(steps);
                scenario.OnStepValidate += i => log.Add($"validated {i}");
                scenario.OnScenarioFinish.AddListener(() => log.Add("finish"));
                scenario.PlayStep(from);
                return (scenario, steps);
            }

            var (player, steps) = Play(0);
            Assert.Equal(new[] { "start A" }, log);
            // Invoking A's validation a second time adds nothing to the log.
            steps[0].OnStepValidate.Invoke();
            steps[0].OnStepValidate.Invoke();
            // B already validated during its start, so this later invoke is ignored as well.
            steps[1].OnStepValidate.Invoke();
            Assert.Equal(new[] { "start A", "validated 0", "start B", "validated 1", "start C" }, log);
            Assert.Equal(2, player.CurrentStepIndex);
            steps[2].OnStepValidate.Invoke();
            Assert.Equal(new[] { "validated 2", "finish" }, log.Skip(5));
            Assert.All(steps, s => Assert.True(s.IsValidated));

            // Resumed at a step, as a save is: the steps before it are not played; a finished save only finishes.
            log.Clear();
            (_, steps) = Play(1);
            // Here only B and C are played, and C's validation finishes the scenario.
            steps[2].OnStepValidate.Invoke();
            // An index past the last step only raises the finish event.
            Play(3);
            Assert.Equal(new[] { "start B", "validated 1", "start C", "validated 2", "finish", "finish" }, log);
            Assert.False(steps[0].IsValidated);
        }

        /// <summary>
        /// A stub step that logs its start. When ValidatesAtStart is set, it raises its own
        /// validation before StartStep returns, which checks that the player handles a validation
        /// raised during a start.
        /// </summary>
        private sealed class Step : IScenarioStep
        {
            private readonly List<string> _log;

            public Step(string id, List<string> log)
            {
                ID = id;
                _log = log;
            }

            public bool ValidatesAtStart { get; set; }

            public string ID { get; set; }

            public int StepIndex { get; set; }

            public bool IsValidated { get; set; }

            public UnityEvent OnStepStart { get; set; } = new UnityEvent();

            public UnityEvent OnStepValidate { get; set; } = new UnityEvent();

            public IStepValidator StepValidator { get; set; }

            public void StartStep()
            {
                _log.Add($"start {ID}");
                if (ValidatesAtStart)
                {
                    OnStepValidate.Invoke();
                }
            }
        }

        /// <summary>The `point` commands on those world points that the camera sees as the hit test says (in the screen, unhidden).</summary>
        private static IEnumerable<string> Seen(IEnumerable<Vector3> points, Func<Vector3, RaycastHit, bool> hits)
        {
            // Camera.main is read when the sequence is enumerated, not when Seen is called.
            var camera = Camera.main;
            foreach (var point in points)
            {
                var screen = camera.WorldToScreenPoint(point);
                // The point must be in front of the camera and inside a 1920 x 1080 screen. The
                // ray checks layer 0 and the terrain layer up to 1000 units, and the caller's test
                // decides if the hit counts.
                if (screen.z > 0f && screen.x > 0f && screen.x < 1920f && screen.y > 0f && screen.y < 1080f
                    && Physics.Raycast(camera.ScreenPointToRay(screen), out var hit, 1000f, 1 | 1 << ForestScene.TerrainLayer) && hits(point, hit))
                {
                    // Invariant formatting keeps a dot as the decimal separator in the command,
                    // whatever the current culture.
                    yield return FormattableString.Invariant($"point {point.x} {point.y} {point.z}");
                }
            }
        }

        /// <summary>The `point` commands on the trunks of those trees that the camera sees.</summary>
        private static IEnumerable<string> SeenTrunks(IEnumerable<Tree> trees)
            => Seen(trees.Select(t => t.transform.position + Vector3.up), (p, hit) => hit.collider.GetComponentInParent<Tree>()?.transform.position == p - Vector3.up);

        /// <summary>Writes a scenario of those activities (Default.json's other fields), then starts a new game on it from the main menu, offline.</summary>
        private static void NewGame(TestPlayer player, string title, params JToken[] activities)
        {
            // Default.json is read again here, so any edits made to it earlier in a test are
            // carried over.
            var scenario = JObject.Parse(File.ReadAllText("Data/Scenarios/Default.json"));
            scenario["Title"] = title;
            scenario["Activities"] = new JArray(activities);
            File.WriteAllText($"Data/Scenarios/{title}.json", scenario.ToString());
            player.Run("click Canvas/LoginMenu/OfflineButton");
            ChooseScenario(player, title);
            player.Run($"click {Main}NewGameButton");
        }

        private static void ChooseScenario(TestPlayer player, string title)
        {
            string list = player.Run($"show {Main}ScenarioListUI");
            // The show output is cut at the quoted title and split on the toggle name. If the
            // title sits in the first toggle, there are 2 pieces and the index is 0. If the title
            // is absent, IndexOf gives -1 and Substring throws.
            int index = list.Substring(0, list.IndexOf($"\"{title}\"")).Split("ScenarioToggle(Clone)").Length - 2;
            player.Run($"click {Main}ScenarioListUI/ScenarioToggleParent/ScenarioToggle(Clone)[{index}]");
        }

        /// <summary>Default.json's activity of that type.</summary>
        private static JObject Activity(string type)
            => (JObject)JObject.Parse(File.ReadAllText("Data/Scenarios/Default.json"))["Activities"].First(a => (string)a["Type"] == type);

        /// <summary>The texts that `show` prints under a path, in order.</summary>
        private static List<string> Texts(TestPlayer player, string path)
            => Regex.Matches(player.Run("show " + path), "\\[text: \"(.*?)\"\\]").Select(m => m.Groups[1].Value).ToList();
    }
}
