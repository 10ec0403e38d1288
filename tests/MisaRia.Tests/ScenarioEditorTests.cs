/*
 * Drives the scenario editor through a text-command TestPlayer and checks both what the UI shows
 * and what ends up on disk. The facts cover sign-in, offline access, local scenario files,
 * parameters, every activity kind, beacons, resources and online upload. Each test starts a
 * player, usually through Offline or SignIn, and sends commands such as click, type, choose,
 * double, wait and file. It then reads back "show" output or the player's logs. Saved scenarios
 * are checked by deserializing the JSON under Data/Scenarios with ReadFile. Commands run strictly
 * in order, so each one depends on the panel state the previous one left.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Utilities;
using Xunit;

namespace MisaRia.Tests
{
    public class ScenarioEditorTests
    {
        /// <summary>
        /// UI path prefixes, each ending in a slash so a child name can be appended directly: Login
        /// + "ConnectButton" gives "Canvas/LoginPanel/ConnectButton".
        /// </summary>
        private const string Login = "Canvas/LoginPanel/";
        private const string List = "Canvas/ScenarioListPanel/";
        private const string Cards = List + "ScenarioCardScrollView/Content/";
        private const string Edition = "Canvas/ScenarioEditionPanel/";
        /// <summary>
        /// Nested prefixes are built from their parents, so Questionnaire expands to
        /// "Canvas/ScenarioEditionPanel/ActivityPanel/QuestionnaireActivityPanel/".
        /// </summary>
        private const string Parameters = Edition + "ParameterPanel/";
        private const string Activities = Edition + "ActivityPanel/";
        private const string Questionnaire = Activities + "QuestionnaireActivityPanel/";
        private const string Instruction = Activities + "InstructionActivityPanel/";
        private const string Event = Activities + "EventActivityPanel/";
        private const string Beacons = Edition + "BeaconPanel/";
        private const string Resources = Edition + "ResourcePanel/";
        /// <summary>
        /// Unlike the prefixes above, these are whole commands. They answer the confirmation dialog
        /// that several actions open and are passed straight to Run or player.Run.
        /// </summary>
        private const string Yes = "click Canvas/ChoicePanel/YesButton";
        private const string No = "click Canvas/ChoicePanel/NoButton";

        /// <summary>
        /// Builds the path of the toggle in the cloned entry at the given index of a toggle list.
        /// The list argument has no trailing slash, so Toggle(Parameters + "SkillsTextToggleList",
        /// 3) yields ".../SkillsTextToggleList/TextToggleParent/TextToggle(Clone)[3]/Toggle".
        /// </summary>
        private static string Toggle(string list, int index) => $"{list}/TextToggleParent/TextToggle(Clone)[{index}]/Toggle";

        /// <summary>
        /// Sends the commands one at a time in the given order and discards their output. Tests
        /// that need the output call player.Run directly.
        /// </summary>
        private static void Run(TestPlayer player, params string[] commands)
        {
            foreach (var command in commands)
            {
                player.Run(command);
            }
        }

        /// <summary>
        /// Starts the ScenarioEditor scene and confirms offline access with Yes, so the scenario
        /// list is open when it returns. The caller owns the player and disposes of it.
        /// </summary>
        private static TestPlayer Offline()
        {
            var player = new TestPlayer("ScenarioEditor");
            Run(player, $"click {Login}OfflineAccessButton", Yes);
            return player;
        }

        /// <summary>
        /// Clicking ConnectButton starts the sign-in, and TestLms.SignIn then receives the same
        /// player to complete it.
        /// </summary>
        private static void SignIn(TestPlayer player)
        {
            player.Run($"click {Login}ConnectButton");
            TestLms.SignIn(player);
        }

        /// <summary>
        /// Reads a saved scenario from Data/Scenarios, relative to the working directory, so
        /// assertions check the serialized file rather than the editor's in-memory state.
        /// </summary>
        private static Scenario ReadFile(string fileName)
            => ScenarioSerializer.Deserialize(File.ReadAllText(Path.Combine("Data", "Scenarios", fileName)));

        [Fact]
        public void LoginSignsInThroughTheBrowserAndDisconnectsAfterConfirmation()
        {
            // Before any sign-in, the online access button is disabled.
            using var player = new TestPlayer("ScenarioEditor");
            Assert.Contains("OnlineAccessButton [button: not interactable]", player.Run("show Canvas"));

            SignIn(player);
            // After sign-in the status names the user, the connect button turns into a disconnect
            // button, and no control on the login panel is disabled.
            string login = player.Run("show Canvas/LoginPanel");
            Assert.Contains("StatusText [text: \"Utilisateur : Camille Martin.\"]", login);
            Assert.Contains("ConnectButtonLabel [text: \"Se déconnecter\"]", login);
            Assert.DoesNotContain("not interactable", login);

            // Answering No to the disconnect dialog keeps the user signed in. Only the Yes answer
            // further down signs out and disables online access again.
            Run(player, $"click {Login}ConnectButton", No);
            Assert.Contains("Utilisateur : Camille Martin.", player.Run("show Canvas/LoginPanel"));
            Run(player, $"click {Login}ConnectButton");
            Assert.Contains("TitleText [text: \"Déconnexion\"]", player.Run("show Canvas/ChoicePanel"));
            player.Run(Yes);
            login = player.Run("show Canvas/LoginPanel");
            Assert.Contains("StatusText [text: \"Aucun utilisateur connecté.\"]", login);
            Assert.Contains("OnlineAccessButton [button: not interactable]", login);
        }

        [Fact]
        public void SignInNotCompletedInTimeIsReportedAndOfflineAccessAsksFirst()
        {
            // A one-second sign-in timeout lets the test reach the expired state quickly, while
            // the status still shows the pending text right after the click.
            using var player = new TestPlayer("ScenarioEditor", signInTimeoutSeconds: 1);
            player.Run($"click {Login}ConnectButton");
            Assert.Contains("Connexion en cours...", player.Run("show Canvas/LoginPanel/StatusText"));
            // Thread.Sleep spends real time beyond the one-second timeout, and the status is read
            // only after a further wait command has let the player run.
            Thread.Sleep(1500);
            player.Run("wait 0.1");
            Assert.Contains("Délai de connexion dépassé.", player.Run("show Canvas/LoginPanel/StatusText"));

            // Offline access asks first. With No the login screen stays, so show reports the list
            // panel as "not found"; with Yes the list panel appears.
            Run(player, $"click {Login}OfflineAccessButton", No);
            Assert.Equal("not found: Canvas/ScenarioListPanel", player.Run("show Canvas/ScenarioListPanel"));
            Run(player, $"click {Login}OfflineAccessButton");
            Assert.Contains("TitleText [text: \"Accès hors-ligne\"]", player.Run("show Canvas/ChoicePanel"));
            player.Run(Yes);
            Assert.Contains("CreateScenarioButton", player.Run("show Canvas/ScenarioListPanel"));
        }

        [Fact]
        public void LocalScenariosAreCreatedListedOpenedAndDeletedAndInvalidFilesSkipped()
        {
            using var player = Offline();
            // Default.json is removed so the saved scenario is the only file and the exact file
            // list can be compared.
            File.Delete("Data/Scenarios/Default.json");
            // A new scenario titled Second is saved as Second.json, a name derived from its title.
            Run(player, $"click {List}CreateScenarioButton", $"type {Parameters}TitleField Second", $"click {Edition}SaveScenarioButton");
            Assert.Equal(new[] { "Second.json" }, Directory.GetFiles("Data/Scenarios").Select(Path.GetFileName));

            // Two bad files are written: one parses but lacks required fields, the other is not
            // JSON. Both must be left out when the list is rebuilt.
            File.WriteAllText("Data/Scenarios/Incomplet.json", "{ \"Title\": \"Incomplet\" }");
            File.WriteAllText("Data/Scenarios/Casse.json", "{ pas du json");
            // Revert, confirmed with Yes, discards the unsaved title change and restores the saved
            // title.
            Run(player, $"type {Parameters}TitleField Modifié", $"click {Edition}RevertScenarioButton", Yes);
            Assert.Contains("[input: \"Second\"]", player.Run($"show {Parameters}TitleField"));
            // Returning to the list reloads the files. The incomplete file is skipped with a
            // generic warning, and the broken file with a warning that names it.
            Run(player, $"click {Edition}BackButton", Yes);
            string cards = player.Run($"show {Cards}");
            Assert.Contains("TitleText [text: \"Second\"]", cards);
            Assert.Contains("IdOrFileText [text: \"Local : Second.json\"]", cards);
            Assert.DoesNotContain("Incomplet", cards);
            Assert.Contains("[Warning] A scenario is not fully defined and will be ignored.", player.Logs);
            Assert.Contains(player.Logs, l => l.StartsWith("[Warning] The file '") && l.EndsWith("Casse.json' is not a valid scenario json file."));

            // Selecting the card and pressing OpenScenarioButton opens the same scenario as the
            // later double click. That double click comes after a one-second wait.
            Run(player, $"click {Cards}ScenarioCard/Toggle", $"click {List}OpenScenarioButton");
            Assert.Contains("ScenarioTitleText [text: \"Second\"]", player.Run("show Canvas/ScenarioEditionPanel/ScenarioTitleText"));
            Run(player, $"click {Edition}BackButton", Yes, "wait 1", $"double {Cards}ScenarioCard/Toggle");
            Assert.Contains("ScenarioTitleText [text: \"Second\"]", player.Run("show Canvas/ScenarioEditionPanel/ScenarioTitleText"));

            // Deletion asks first: No keeps the file, and Yes removes both the file and its card.
            Run(player, $"click {Edition}BackButton", Yes, $"click {Cards}ScenarioCard/Toggle", $"click {List}DeleteLocalScenarioButton", No);
            Assert.True(File.Exists("Data/Scenarios/Second.json"));
            Run(player, $"click {List}DeleteLocalScenarioButton", Yes);
            Assert.False(File.Exists("Data/Scenarios/Second.json"));
            Assert.DoesNotContain("ScenarioCard", player.Run($"show {Cards}"));
        }

        [Fact]
        public void LocalScenariosWhoseTitlesGiveTheSameFileNameKeepTheirOwnFiles()
        {
            using var player = Offline();
            // "Coupe" is saved as Coupe.json. "Coupe !" maps to the same base name, so it is
            // written to Coupe2.json instead of overwriting the first. The second scenario is
            // saved twice, so a repeated save must reuse Coupe2.json.
            Run(player, $"click {List}CreateScenarioButton", $"type {Parameters}TitleField Coupe", $"type {Parameters}DescriptionField Première",
                $"click {Edition}SaveScenarioButton", $"click {Edition}BackButton", Yes,
                $"click {List}CreateScenarioButton", $"type {Parameters}TitleField Coupe !", $"click {Edition}SaveScenarioButton",
                $"click {Edition}SaveScenarioButton");
            Assert.Equal("Première", ReadFile("Coupe.json").Description);
            Assert.Equal("Coupe !", ReadFile("Coupe2.json").Title);
            // Three files: Default.json, which this test keeps, plus Coupe.json and Coupe2.json. A
            // third Coupe file from the repeated save would make four.
            Assert.Equal(3, Directory.GetFiles("Data/Scenarios").Length);
        }

        [Fact]
        public void ParametersAreWrittenIntoTheSavedScenario()
        {
            using var player = Offline();
            // Each parameter control is set once before a single save. Dropdown and toggle
            // arguments are list positions, which the assertions below map to stored ids and
            // names.
            Run(player, $"click {List}CreateScenarioButton",
                $"type {Parameters}TitleField Coupe d'été",
                $"choose {Parameters}ColorDropdown 4",
                $"type {Parameters}DescriptionField Éclaircie",
                $"choose {Parameters}CourseDropdown 1",
                $"click {Toggle(Parameters + "ModulesTextToggleList", 1)}",
                $"click {Toggle(Parameters + "SkillsTextToggleList", 3)}",
                $"type {Parameters}ContextField Parcelle en pente",
                $"type {Parameters}JobSituationField Technicien",
                $"click {Edition}SaveScenarioButton");
            // The parcel dropdown is never touched and still shows index 0.
            Assert.Contains("ParcelDropdown [dropdown: 0 of \"Mountain\"]", player.Run($"show {Parameters}"));

            // The file name keeps only some characters of the title. "Coupe d'été" loses the
            // space, the apostrophe and both accented letters, giving Coupedt.json.
            var scenario = ReadFile("Coupedt.json");
            Assert.Equal("Coupe d'été", scenario.Title);
            // Offline, the author is the fixed name "Admin".
            Assert.Equal("Admin", scenario.Author);
            // Color index 4 maps to DisplayColor.Green, course index 1 to id 1, modules toggle 1
            // to key 1, and skills toggle 3 to key 3.
            Assert.Equal(DisplayColor.Green, scenario.Color);
            Assert.Equal("Éclaircie", scenario.Description);
            Assert.Equal((1, "BTS"), (scenario.CourseId, scenario.CourseName));
            Assert.Equal("S2", Assert.Single(scenario.Modules, m => m.Key == 1).Value);
            Assert.Equal("Optimiser", Assert.Single(scenario.Skills, s => s.Key == 3).Value);
            Assert.Equal((0, "Mountain"), (scenario.ParcelId, scenario.ParcelName));
            Assert.Equal(("Parcelle en pente", "Technicien"), (scenario.Introduction.Context, scenario.Introduction.JobSituation));
        }

        [Fact]
        public void EveryActivityQuestionAndTaskKindReachesTheSimulatorReader()
        {
            using var player = Offline();
            // Builds one activity for each of the four ActivityTypeDropdown indexes 0 to 3, in
            // that order, and inside them every question and task type. For each kind, the type
            // dropdown is set before the Add button, and repeating Add with the same type adds
            // another item of it. Each BackButton returns to the activity list before the next
            // type is chosen.
            Run(player, $"click {List}CreateScenarioButton", $"click {Edition}ActivityPanelToggle",
                $"click {Activities}AddActivityButton",
                $"type {Activities}InformationActivityPanel/TitleField Accueil",
                $"type {Activities}InformationActivityPanel/TextField Bienvenue",
                $"type {Activities}InformationActivityPanel/ImageField carte.png",
                $"type {Activities}InformationActivityPanel/ResourceField Guide",
                $"click {Activities}InformationActivityPanel/BackButton",

                $"choose {Activities}ActivityTypeDropdown 1", $"click {Activities}AddActivityButton",
                $"type {Questionnaire}TitleField Quiz", $"type {Questionnaire}TimerMinuteField 2",
                $"choose {Questionnaire}TimerSecondSlider 30", $"type {Questionnaire}TriesField 3",
                $"choose {Questionnaire}CompletionRateSlider 75",
                $"click {Questionnaire}AddQuestionButton",
                $"type {Questionnaire}MultiAnswerQuestionPanel/StatementField Essence ?",
                $"click {Questionnaire}MultiAnswerQuestionPanel/AddAnswerButton",
                $"click {Questionnaire}MultiAnswerQuestionPanel/AddAnswerButton",
                $"type {Questionnaire}MultiAnswerQuestionPanel/AnswerCardParent/Vide/AnswerField Chêne",
                $"type {Questionnaire}MultiAnswerQuestionPanel/AnswerCardParent/Vide[1]/AnswerField Pin",
                $"click {Questionnaire}MultiAnswerQuestionPanel/AnswerCardParent/Vide/CorrectToggle",
                $"choose {Questionnaire}QuestionTypeDropdown 1", $"click {Questionnaire}AddQuestionButton",
                $"type {Questionnaire}NumericalQuestionPanel/ExactValueField 12.5",
                $"click {Questionnaire}AddQuestionButton",
                $"choose {Questionnaire}NumericalQuestionPanel/CorrectionValidationDropdown 1",
                $"type {Questionnaire}NumericalQuestionPanel/RangedValueXField 10",
                $"type {Questionnaire}NumericalQuestionPanel/RangedValueYField 20",
                $"choose {Questionnaire}QuestionTypeDropdown 2", $"click {Questionnaire}AddQuestionButton",
                $"click {Questionnaire}FreeQuestionPanel/AddCorrectionWordButton",
                $"type {Questionnaire}FreeQuestionPanel/CorrectionWordCardParent/Vide/CorrectionWordField hêtre",
                $"click {Questionnaire}BackButton",

                $"choose {Activities}ActivityTypeDropdown 2", $"click {Activities}AddActivityButton",
                $"type {Instruction}StatementField Marquez",
                $"click {Toggle(Instruction + "EnabledActionsTextToggleList", 0)}",
                $"click {Toggle(Instruction + "EnabledMenusTextToggleList", 3)}",
                $"click {Instruction}AddTaskButton",
                $"choose {Instruction}TaskTypeDropdown 1", $"click {Instruction}AddTaskButton",
                $"type {Instruction}UpdateForestTaskPanel/DurationField 5",
                $"choose {Instruction}TaskTypeDropdown 2", $"click {Instruction}AddTaskButton",
                $"choose {Instruction}MarkTaskPanel/MarkTypeDropdown 1",
                $"click {Toggle(Instruction + "MarkTaskPanel/ZonesTextToggleList", 1)}",
                $"choose {Instruction}MarkTaskPanel/MarkValidationDropdown 1",
                $"type {Instruction}MarkTaskPanel/BasalAreaField 12.5",
                $"choose {Instruction}TaskTypeDropdown 3", $"click {Instruction}AddTaskButton",
                $"type {Instruction}AddAreaTaskPanel/SizeXField 20", $"type {Instruction}AddAreaTaskPanel/SizeYField 4",
                $"choose {Instruction}TaskTypeDropdown 4", $"click {Instruction}AddTaskButton",
                $"choose {Instruction}AddEquipmentTaskPanel/EquipmentTypeDropdown 2",
                $"type {Instruction}AddEquipmentTaskPanel/SizeXField 6", $"type {Instruction}AddEquipmentTaskPanel/NumberField 2",
                $"choose {Instruction}TaskTypeDropdown 5", $"click {Instruction}AddTaskButton",
                $"click {Toggle(Instruction + "PlantTaskPanel/TreeSpeciesTextToggleList", 0)}",
                $"click {Toggle(Instruction + "PlantTaskPanel/ZonesTextToggleList", 0)}",
                $"type {Instruction}PlantTaskPanel/NumberField 30",
                $"click {Instruction}BackButton",

                $"choose {Activities}ActivityTypeDropdown 3", $"click {Activities}AddActivityButton",
                $"type {Event}DurationField 2",
                $"click {Event}UseCutForAllTreesToggle",
                $"choose {Event}TreeSpeciesDropdown 8", $"click {Event}AddTreeCutToggle",
                $"type {Event}AgeRangeYField 80", $"choose {Event}DeerProtectionDropdown 2",
                $"choose {Event}TreeCutRateSlider 40", $"choose {Event}ShrubCutRateSlider 30",
                $"click {Event}BackButton",
                $"click {Edition}SaveScenarioButton");

            // The saved list keeps creation order: information, questionnaire, instruction, then
            // event.
            var activities = ReadFile("Nouveau.json").Activities;
            var information = Assert.IsType<InformationActivity>(activities[0]);
            Assert.Equal(("Accueil", "Bienvenue", "carte.png", "Guide"), (information.Title, information.Text, information.Image, information.Resource));

            var questionnaire = Assert.IsType<QuestionnaireActivity>(activities[1]);
            // Minutes come from a text field and seconds from a slider. The completion rate slider
            // value of 75 is stored unchanged, unlike the event cut rates below.
            Assert.Equal(("Quiz", 2, 30, 3, 75f), (questionnaire.Title, questionnaire.Timer.Minutes, questionnaire.Timer.Seconds, questionnaire.Tries, questionnaire.CompletionRate));
            var multiAnswer = Assert.IsType<MultiAnswerQuestion>(questionnaire.Questions[0]);
            Assert.Equal("Essence ?", multiAnswer.Statement);
            // Answer cards keep their order, and only the first had its Correct toggle clicked.
            Assert.Equal(new[] { ("Chêne", true), ("Pin", false) }, multiAnswer.Answers.Select(a => (a.Content, a.Correct)));
            // The first numerical question keeps the default Exact validation. The second switched
            // to Ranged through dropdown index 1 and stores its bounds in RangedValue x and y.
            var exact = Assert.IsType<NumericalQuestion>(questionnaire.Questions[1]);
            Assert.Equal((CorrectionValidation.Exact, 12.5f), (exact.CorrectionValidation, exact.ExactValue));
            var ranged = Assert.IsType<NumericalQuestion>(questionnaire.Questions[2]);
            Assert.Equal((CorrectionValidation.Ranged, 10f, 20f), (ranged.CorrectionValidation, ranged.RangedValue.x, ranged.RangedValue.y));
            Assert.Equal(new[] { "hêtre" }, Assert.IsType<FreeQuestion>(questionnaire.Questions[3]).CorrectionWords);

            var instruction = Assert.IsType<InstructionActivity>(activities[2]);
            Assert.Equal("Marquez", instruction.Statement);
            // Clicking action toggle 0 removes MultipleSelect and leaves 13 actions, so the
            // actions start enabled. Clicking menu toggle 3 adds HistogramAndIBP after the
            // Inventory and Mark menus already present.
            Assert.DoesNotContain(EnabledAction.MultipleSelect, instruction.EnabledActions);
            Assert.Equal(13, instruction.EnabledActions.Count);
            Assert.Equal(new[] { EnabledMenu.Inventory, EnabledMenu.Mark, EnabledMenu.HistogramAndIBP }, instruction.EnabledMenus);
            // Task type 0 is added without edits and keeps the default resource name "Par défaut".
            Assert.Equal("Par défaut", Assert.IsType<OpenResourceTask>(instruction.Tasks[0]).ResourceName);
            Assert.Equal(5, Assert.IsType<UpdateForestTask>(instruction.Tasks[1]).Duration);
            var mark = Assert.IsType<MarkTask>(instruction.Tasks[2]);
            // Mark type index 1 stores MarkType.Future and validation index 1 stores
            // MarkValidation.BasalArea with the typed 12.5.
            Assert.Equal((MarkType.Future, MarkValidation.BasalArea, 12.5f), (mark.MarkType, mark.MarkValidation, mark.BasalArea));
            Assert.Equal(new[] { Zone.Flat, Zone.Slope }, mark.Zones);
            var area = Assert.IsType<AddAreaTask>(instruction.Tasks[3]);
            Assert.Equal((20f, 4f), (area.Size.x, area.Size.y));
            var equipment = Assert.IsType<AddEquipmentTask>(instruction.Tasks[4]);
            Assert.Equal((EquipmentType.WoodDeposit, 2, 6f), (equipment.EquipmentType, equipment.Number, equipment.Size.x));
            var plant = Assert.IsType<PlantTask>(instruction.Tasks[5]);
            Assert.Equal(30, plant.Number);
            // Clicking species toggle 0 removes Alder and leaves 8 species.
            Assert.Equal(8, plant.TreeSpecies.Count);
            Assert.DoesNotContain(TreeSpecies.Alder, plant.TreeSpecies);
            Assert.Equal(new[] { Zone.Humid, Zone.Slope }, plant.Zones);

            var stormEvent = Assert.IsType<EventActivity>(activities[3]);
            Assert.Equal(2, stormEvent.Duration);
            // Clicking UseCutForAllTrees turns the shared tree cut off, so the oak cut is stored
            // in CutForEachTree while shrubs keep their shared cut.
            Assert.False(stormEvent.UseCutForAllTrees);
            var oakCut = Assert.Single(stormEvent.CutForEachTree, c => c.Key == TreeSpecies.Oak).Value;
            // Tree species index 8 is Oak and deer protection index 2 is Without. Slider
            // percentages are divided by 100: 40 gives a cut rate of 0.4, and 30 gives 0.3.
            Assert.Equal((80f, DeerProtectionChoice.Without, 0.4f), (oakCut.AgeRange.y, oakCut.DeerProtectionChoice, oakCut.CutRate));
            Assert.True(stormEvent.UseCutForAllShrubs);
            Assert.Equal(0.3f, stormEvent.CutForAllShrubs.CutRate);
        }

        [Fact]
        public void AReopenedEventActivityShowsAndKeepsItsOwnSpeciesCuts()
        {
            using var player = Offline();
            string open = $"click {Activities}AddActivityButton";
            // The first event gets per-species cuts for tree species 2 and 8 and for one shrub
            // species. The second event keeps shared cuts and only sets its age range top to 99.
            Run(player, $"click {List}CreateScenarioButton", $"click {Edition}ActivityPanelToggle", $"choose {Activities}ActivityTypeDropdown 3",
                open, $"click {Event}UseCutForAllTreesToggle", $"choose {Event}TreeSpeciesDropdown 2", $"click {Event}AddTreeCutToggle",
                $"choose {Event}TreeSpeciesDropdown 8", $"click {Event}AddTreeCutToggle",
                $"click {Event}UseCutForAllShrubsToggle", $"choose {Event}ShrubSpeciesDropdown 1", $"click {Event}AddShrubCutToggle",
                $"click {Event}BackButton",
                open, $"type {Event}AgeRangeYField 99", $"click {Event}BackButton",
                $"click {Activities}ActivityCardParent/ActivityCard/Toggle", $"click {Activities}OpenActivityButton");
            // Reopening the first card shows its per-species shrub toggle still on.
            Assert.Contains("AddShrubCutToggle [toggle: on]", player.Run($"show {Event}"));

            // Opening the second event and then the first again must not carry the second's state
            // across, so the first still shows its per-species tree toggle on.
            Run(player, $"click {Event}BackButton", $"click {Activities}ActivityCardParent/ActivityCard[1]/Toggle", $"click {Activities}OpenActivityButton",
                $"click {Event}BackButton", $"click {Activities}ActivityCardParent/ActivityCard/Toggle", $"click {Activities}OpenActivityButton");
            Assert.Contains("AddTreeCutToggle [toggle: on]", player.Run($"show {Event}"));

            Run(player, $"click {Event}BackButton", $"click {Edition}SaveScenarioButton");
            var activities = ReadFile("Nouveau.json").Activities;
            // The first event keeps the default age range top of 1 in its shared tree cut, and the
            // 99 typed into the second stays with the second.
            Assert.Equal(1f, Assert.IsType<EventActivity>(activities[0]).CutForAllTrees.AgeRange.y);
            Assert.Equal(99f, Assert.IsType<EventActivity>(activities[1]).CutForAllTrees.AgeRange.y);
        }

        [Fact]
        public void ActivitiesOpenReorderAndRemove()
        {
            using var player = Offline();
            // After two information activities are added, the second one is left selected.
            Run(player, $"click {List}CreateScenarioButton", $"click {Edition}ActivityPanelToggle",
                $"click {Activities}AddActivityButton", $"type {Activities}InformationActivityPanel/TitleField Premier",
                $"click {Activities}InformationActivityPanel/BackButton",
                $"click {Activities}AddActivityButton", $"type {Activities}InformationActivityPanel/TitleField Second",
                $"click {Activities}InformationActivityPanel/BackButton");
            // The appended newline means "UpActivityButton\n" matches only a line without an
            // attribute list, that is, an interactable button. Down is disabled because the
            // selected card is last.
            Assert.Contains("UpActivityButton\n", player.Run($"show {Activities}") + "\n");
            Assert.Contains("DownActivityButton [button: not interactable]", player.Run($"show {Activities}"));

            // Moving the selected Second up puts it first, which disables Up.
            Run(player, $"click {Activities}UpActivityButton");
            Assert.Contains("UpActivityButton [button: not interactable]", player.Run($"show {Activities}"));
            string cards = player.Run($"show {Activities}ActivityCardParent");
            Assert.True(cards.IndexOf("Second") < cards.IndexOf("Premier"));

            // After the move, card index 1 holds the first-created activity, Premier.
            Run(player, $"click {Activities}ActivityCardParent/ActivityCard[1]/Toggle", $"click {Activities}OpenActivityButton");
            Assert.Contains("[input: \"Premier\"]", player.Run($"show {Activities}InformationActivityPanel/TitleField"));
            // RemoveActivityButton removes the selected Premier and leaves one card, which the
            // double click after a one-second wait opens.
            Run(player, $"click {Activities}InformationActivityPanel/BackButton", $"click {Activities}RemoveActivityButton",
                "wait 1", $"double {Activities}ActivityCardParent/ActivityCard/Toggle");
            Assert.Contains("[input: \"Second\"]", player.Run($"show {Activities}InformationActivityPanel/TitleField"));
            Run(player, $"click {Activities}InformationActivityPanel/BackButton", $"click {Edition}SaveScenarioButton");
            // Exactly one activity, Second, reaches the saved file.
            Assert.Equal("Second", Assert.Single(ReadFile("Nouveau.json").Activities).Title);
        }

        [Fact]
        public void BeaconsTakeAResourceCreatedInTheEditor()
        {
            using var player = Offline();
            // The file is written to the working directory so the "file" command can answer the
            // picker opened by AttachedFileButton.
            File.WriteAllText("guide.txt", "Guide de martelage");
            Run(player, $"click {List}CreateScenarioButton", $"click {Edition}ResourcePanelToggle",
                $"click {Resources}CreateResourceButton", $"type {Resources}TitleField Guide",
                $"click {Resources}AttachedFileButton", "file guide.txt",
                $"click {Resources}SaveResourceButton");
            // The new resource is saved in Data/Resources/NewResource, with a copy of the attached
            // file and a Resource.json that holds its title.
            Assert.Equal("Guide de martelage", File.ReadAllText("Data/Resources/NewResource/guide.txt"));
            Assert.Contains("\"Title\":\"Guide\"", File.ReadAllText("Data/Resources/NewResource/Resource.json"));
            Assert.Contains("FileNameText [text: \"Fichier : guide.txt\"]", player.Run($"show {Resources}ResourceCardParent"));

            // Position type index 1 reads the position from TreeField. The second beacon's type is
            // left unchanged and is saved with coordinates.
            Run(player, $"click {Edition}BeaconPanelToggle", $"click {Beacons}AddBeaconButton",
                $"type {Beacons}IdField B1", $"type {Beacons}TitleField Vieux chêne", $"type {Beacons}DescriptionField Arbre remarquable",
                $"choose {Beacons}PositionTypeDropdown 1", $"type {Beacons}TreeField 42",
                $"click {Beacons}AddBeaconButton", $"type {Beacons}CoordinatesXField 3.5", $"type {Beacons}CoordinatesYField 7",
                $"click {Beacons}UnselectBeaconsButton");
            string cards = player.Run($"show {Beacons}BeaconCardParent");
            Assert.Contains("PositionText [text: \"Position : 42 (arbre)\"]", cards);
            Assert.Contains("PositionText [text: \"Position : (3.5, 7)\"]", cards);
            // A beacon card shows the resource created above as its resource, and the saved beacon
            // carries the same ResourceName.
            Assert.Contains("ResourceText [text: \"Ressource : Guide\"]", cards);

            Run(player, $"click {Edition}SaveScenarioButton");
            var beacons = ReadFile("Nouveau.json").Beacons;
            Assert.Equal(("B1", "Vieux chêne", "Arbre remarquable", PositionType.Tree, "42", "Guide"),
                (beacons[0].ID, beacons[0].Title, beacons[0].Description, beacons[0].PositionType, beacons[0].Tree, beacons[0].ResourceName));
            Assert.Equal((PositionType.Coordinates, 3.5f, 7f), (beacons[1].PositionType, beacons[1].Coordinates.x, beacons[1].Coordinates.y));

            // Deleting the selected resource, confirmed with Yes, removes its whole folder,
            // including the copied file.
            Run(player, $"click {Edition}ResourcePanelToggle", $"click {Resources}ResourceCardParent/ResourceCard/Toggle",
                $"click {Resources}DeleteLocalResourceButton", Yes);
            Assert.False(Directory.Exists("Data/Resources/NewResource"));
        }

        [Fact]
        public void ResourcesAreReadFromLocalFoldersAndAnUnsavedAttachedFileIsDiscarded()
        {
            using var player = Offline();
            File.WriteAllText("guide.txt", "Guide de martelage");
            // Three resource folders: a valid local one, a valid one named by a number, and one
            // with broken JSON.
            foreach (var (folder, json) in new[] { ("Locale", "{ \"Title\": \"Locale\", \"Author\": \"Admin\" }"), ("12", "{ \"Title\": \"En ligne\", \"Author\": \"Admin\" }"), ("Casse", "{ pas du json") })
            {
                Directory.CreateDirectory("Data/Resources/" + folder);
                File.WriteAllText($"Data/Resources/{folder}/Resource.json", json);
            }
            // Refresh lists only the local folder. The numerically named folder is not shown
            // offline, and the broken file is reported with a warning.
            Run(player, $"click {List}CreateScenarioButton", $"click {Edition}ResourcePanelToggle", $"click {Resources}RefreshResourcesButton");
            string cards = player.Run($"show {Resources}ResourceCardParent");
            Assert.Contains("TitleText [text: \"Locale\"]", cards);
            Assert.DoesNotContain("En ligne", cards);
            Assert.Contains(player.Logs, l => l.StartsWith("[Warning] The file '") && l.EndsWith("Resource.json' is not a valid resource json file."));

            // Attaching a file and then leaving the selection with Yes discards the attachment. On
            // reselection no attached file is shown, and saving copies nothing into the folder.
            Run(player, $"click {Resources}ResourceCardParent/ResourceCard/Toggle", $"click {Resources}AttachedFileButton", "file guide.txt",
                $"click {Resources}UnselectResourcesButton", Yes, $"click {Resources}ResourceCardParent/ResourceCard/Toggle");
            Assert.DoesNotContain("AttachedFileObject", player.Run($"show {Resources}"));
            Run(player, $"click {Resources}SaveResourceButton");
            Assert.False(File.Exists("Data/Resources/Locale/guide.txt"));
        }

        [Fact]
        public void OnlineTheScenarioAndItsResourceAreUploadedThenListedFromTheLms()
        {
            using var player = new TestPlayer("ScenarioEditor");
            File.WriteAllText("consigne.txt", "Consigne de sécurité");
            SignIn(player);
            // Online access follows sign-in. The half-second waits come before each state read
            // that depends on the LMS.
            Run(player, $"click {Login}OnlineAccessButton", $"click {List}CreateScenarioButton", "wait 0.5");
            // Online, the course list comes from the LMS and the author from the signed-in user,
            // replacing the offline "Admin".
            string parameters = player.Run($"show {Parameters}");
            Assert.Contains("CourseDropdown [dropdown: 0 of \"Bac Professionnel\", \"BTS Gestion Forestière\", \"CAPa Travaux forestiers\"]", parameters);
            Assert.Contains("AuthorField [text: \"Camille Martin\"]", parameters);

            // The resource is created, saved with its attached file and found again after a
            // refresh, all through the online resource panel.
            Run(player, $"click {Edition}ResourcePanelToggle", "wait 0.5", $"click {Resources}CreateResourceButton", "wait 0.5",
                $"type {Resources}TitleField Consigne en ligne",
                $"click {Resources}AttachedFileButton", "file consigne.txt", $"click {Resources}SaveResourceButton", "wait 0.5",
                $"click {Resources}RefreshResourcesButton", "wait 0.5");
            string resources = player.Run($"show {Resources}ResourceCardParent");
            Assert.Contains("TitleText [text: \"Consigne en ligne\"]", resources);
            Assert.Contains("FileNameText [text: \"Fichier : consigne.txt\"]", resources);

            Run(player, $"click {Edition}ParameterPanelToggle", "wait 0.5",
                $"type {Parameters}TitleField Scénario en ligne", $"choose {Parameters}CourseDropdown 1",
                $"click {Toggle(Parameters + "SkillsTextToggleList", 3)}",
                $"click {Edition}SaveScenarioButton", "wait 0.5", $"click {Edition}BackButton", Yes, "wait 0.5");
            // Saving online writes no local scenario file, so only the pre-existing Default.json
            // remains.
            Assert.Equal(new[] { "Default.json" }, Directory.GetFiles("Data/Scenarios").Select(Path.GetFileName));
            string cards = player.Run($"show {Cards}");
            int card = cards.IndexOf("Scénario en ligne");
            // The card text is passed as the failure message. The check needs the title found
            // after the start of the text.
            Assert.True(card > 0, cards);
            // From the card onward, an online scenario shows a numeric ID instead of a local file
            // name, and one selected skill reads "1 compétence".
            Assert.Matches("IdOrFileText \\[text: \"ID : [0-9]+\"\\]", cards.Substring(card));
            Assert.Contains("SkillsText [text: \"1 compétence\"]", cards.Substring(card));

            // Quitting removes the resources downloaded from the LMS
            Assert.NotEmpty(Directory.GetDirectories("Data/Resources"));
            // Quit asks for confirmation, and the resource folders are checked only after the Yes
            // answer.
            Run(player, "quit", Yes);
            Assert.Empty(Directory.GetDirectories("Data/Resources"));
        }
    }
}
