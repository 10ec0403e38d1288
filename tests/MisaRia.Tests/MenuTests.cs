/*
 * Runs the game from LoginMenu through MainMenu into the Simulator scene, offline and signed in to
 * the test LMS. Checks the scene name, UI text, files under Data and simulator services. The
 * online tests first put data on the server, either through the requesters or by running the
 * ParcelUploader and ScenarioEditor scenes in their own players, and only then log in to see it
 * listed.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Common.Lms;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.Equipments;
using BrivaTec.MisaRia.Simulator.Trees;
using BrivaTec.MisaRia.Simulator.Session;
using BrivaTec.MisaRia.Simulator.UI;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace MisaRia.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Path prefixes that the tests join with element names to build TestPlayer targets.
        /// </summary>
        private const string Login = "Canvas/LoginMenu/";
        private const string Main = "Canvas/MainMenu/";
        /// <summary>
        /// With no index, the target is the first ScenarioToggle clone.
        /// </summary>
        private const string FirstScenario = Main + "ScenarioListUI/ScenarioToggleParent/ScenarioToggle(Clone)";
        private const string SaveMenu = "Canvas/PauseMenu/PauseMenuPanel/SaveMenu/";

        /// <summary>
        /// Types both fields before pressing Connect, so the button reads the typed credentials.
        /// </summary>
        private static void SignIn(TestPlayer player, string email, string password)
        {
            player.Run($"type {Login}EmailInputField {email}");
            player.Run($"type {Login}PasswordInputField {password}");
            player.Run($"click {Login}ConnectButton");
        }

        [Fact]
        public void LoginOpensTheMainMenuWithTheUsersName()
        {
            using var player = new TestPlayer("LoginMenu");
            SignIn(player, TestLms.Email, TestLms.Password);

            Assert.Equal("MainMenu", player.Run("scene"));
            Assert.Contains("UserNameText [text: \"Camille Martin\"]", player.Run("show Canvas/MainMenu"));
        }

        [Fact]
        public void RefusedLoginsShowTheApiOrNetworkMessage()
        {
            using var player = new TestPlayer("LoginMenu");
            SignIn(player, TestLms.Email, "wrong");
            Assert.Contains("StatusText [text: \"Identifiants incorrects.\"]", player.Run($"show {Login}StatusText"));

            // Empty credentials get the same message as a wrong password.
            SignIn(player, "", "");
            Assert.Contains("StatusText [text: \"Identifiants incorrects.\"]", player.Run($"show {Login}StatusText"));

            // Rewrites the settings file so the LMS and login URLs point at another address. The
            // next login, though its credentials are valid, must show the connection message and
            // stay on LoginMenu.
            File.WriteAllText(Path.Combine("MisaRia_Data", "StreamingAssets", "Settings.json"),
                "{ \"LmsUrl\": \"http://127.0.0.1:9\", \"LoginUrl\": \"http://127.0.0.1:9/api/v2-login.php\" }");
            SignIn(player, TestLms.Email, TestLms.Password);
            Assert.Contains("Connexion au serveur impossible", player.Run($"show {Login}StatusText"));
            Assert.Equal("LoginMenu", player.Run("scene"));
        }

        [Fact]
        public void OfflineANewGameOnAListedScenarioPlaysItWithItsPlot()
        {
            using var player = new TestPlayer("LoginMenu");
            player.Run($"click {Login}OfflineButton");
            // Offline, the user name field shows the offline label instead of a user.
            Assert.Contains("UserNameText [text: \"Hors-ligne\"]", player.Run($"show {Main}"));
            Assert.Contains("TitleText [text: \"Scénario par défaut\"]", player.Run($"show {FirstScenario}"));

            player.Run($"click {FirstScenario}");
            player.Run($"click {Main}NewGameButton");

            Assert.Equal("Simulator", player.Run("scene"));
            Assert.Equal("Default.json", CurrentSession.Scenario.FileName);
            Assert.EndsWith("Mountain.json", CurrentSession.Save.ParcelFilePath);
            // The default scenario's plot file has been loaded into Eden; 384 is the tree count
            // the test expects from it.
            Assert.Equal(384, EdenInterface.GroupSize(EdenParcelManager.TreeGroup()));
        }

        [Fact]
        public void AManualSaveFromThePauseMenuIsListedAndRestoresItsMarksEquipmentAndSaplings()
        {
            using var player = new TestPlayer("LoginMenu");
            player.Run($"click {Login}OfflineButton");
            player.Run($"click {FirstScenario}");
            player.Run($"click {Main}NewGameButton");
            // The three Next clicks and Understood close the opening popups so the action menu can
            // be reached; the last command opens equipment creation.
            foreach (var command in new[] { "PopUps/Information/Next", "PopUps/Information/Next", "PopUps/Information/Next", "PopUps/Notification/Understood",
                "ActionMenu/EquipmentCreation" })
            {
                player.Run($"click Canvas/{command}");
            }
            // Points at ground position (30, 5) for the equipment. Dropdown option 1 is the
            // Watchtower checked at the end.
            player.Run(ToolsChangeTests.Point(ToolsChangeTests.Ground(30f, 5f)));
            player.Run("choose Canvas/PrincipalMenu/Menu/Action/EquipmentCreation/EquipmentDropdown 1");
            player.Run("click Canvas/PrincipalMenu/Menu/Action/EquipmentCreation/ValidateButton");
            player.Run("click Canvas/ActionMenu/PlantSingle");
            // Plants one sapling at ground position (12, 9).
            player.Run(ToolsChangeTests.Point(ToolsChangeTests.Ground(12f, 9f)));
            player.Run("click Canvas/PrincipalMenu/Menu/Action/SinglePlant/ValidateButton");
            player.Run("click Canvas/ActionMenu/MarkForCut");
            // Marks for cut under the cursor at screen point (960, 540); the restored save must
            // hold exactly one marked tree.
            player.Run("mouse 960 540");
            // Escape opens the pause menu that holds the save menu.
            player.Run("key Escape");
            player.Run($"type {SaveMenu}ManualSaveNameField Essai");
            player.Run($"click {SaveMenu}NewManualSaveButton");
            // The save folder name joins Manual, the scenario name Default and the typed name
            // Essai.
            Assert.True(File.Exists("Data/Saves/Manual_Default_Essai/Save.json"));
            Assert.True(File.Exists("Data/Saves/Manual_Default_Essai/Plot.json"));

            player.Run("click Canvas/PauseMenu/PauseMenuPanel/MainMenuButton");
            player.Run($"click {FirstScenario}");
            Assert.Contains("NameText [text: \"Essai\"]", player.Run($"show {Main}SaveListUI"));
            // A double click on the listed save loads it.
            player.Run($"double {Main}SaveListUI/SaveDataToggleParent/SaveDataToggle(Clone)");

            Assert.Equal("Simulator", player.Run("scene"));
            // The restored plot is the saved Plot.json, not the scenario's Mountain.json.
            Assert.Equal("Data/Saves/Manual_Default_Essai/Plot.json", CurrentSession.Save.ParcelFilePath);
            Assert.Single(Object.FindObjectOfType<TreeManager>().TreeList, t => t.TreeData.IsMarkedForCut);
            Assert.Equal(1, DependencyService.GetService<IMarker>().TotalMarkingInfo.MarkedEntitiesCount);
            Assert.Equal(InternalEquipmentType.Watchtower, Assert.Single(DependencyService.GetService<ForestEquipmentManager>().ForestEquipments).Type);
            Assert.Single(DependencyService.GetService<TreePlantManager>().PlantedSaplings.Values.SelectMany(s => s));
        }

        [Fact]
        public void OnlineTheSavesListedAreThoseOfTheLastChosenScenario()
        {
            using var player = new TestPlayer("LoginMenu");
            SignIn(player, TestLms.Email, TestLms.Password);
            // Set at the end of Upload; the loop below waits at most 100 × 0.1 s for it.
            bool uploaded = false;
            async UniTaskVoid Upload()
            {
                // Copies the local default scenario under a new title. Creating it on the server
                // gives the id that the update and the save upload both need.
                var scenario = ScenarioSerializer.Deserialize(File.ReadAllText("Data/Scenarios/Default.json"));
                scenario.Title = "En ligne";
                scenario.Id = await ScenarioRequester.CreateScenario(CurrentSession.Token);
                await ScenarioRequester.UpdateScenario(CurrentSession.Token, ScenarioSerializer.Serialize(scenario), scenario);
                using var zip = new MemoryStream();
                // leaveOpen is true and the inner block closes the writer and archive first, so
                // the zip is complete before ToArray reads the stream.
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                using (var writer = new StreamWriter(archive.CreateEntry("Save.json").Open()))
                {
                    writer.Write("{ \"Name\": \"Partie en ligne\" }");
                }
                await UserRequester.UploadSave(CurrentSession.Token, zip.ToArray(), "Partie.zip", FileNature.Manual, scenario.Id);
                uploaded = true;
            }
            Upload().Forget();
            for (int wait = 0; wait < 100 && !uploaded; wait++)
            {
                player.Run("wait 0.1");
            }
            // Reloading MainMenu fetches the scenario list again, now including the uploaded one.
            SceneManager.LoadScene("MainMenu");
            player.Run("wait 0.1");

            // The online scenario is chosen, then the local one before the online saves have come.
            var toggles = Object.FindObjectsOfType<ScenarioToggle>().Select(t => t.GetComponent<Toggle>()).ToList();
            var online = toggles.Last(t => t.GetComponentsInChildren<TMP_Text>().Any(x => x.text == "En ligne"));
            online.isOn = true;
            toggles.First(t => t.GetComponentsInChildren<TMP_Text>().Any(x => x.text == "Scénario par défaut")).isOn = true;
            // Twenty waits give a late online response time to arrive; the list must still not
            // show it while the local scenario is chosen.
            Assert.DoesNotContain("Partie en ligne", SavesAfter(player, 20));
            online.isOn = true;
            Assert.Contains("NameText [text: \"Partie en ligne\"]", SavesAfter(player, 100));
        }

        /// <summary>The saves list once it shows the online save, or after that many waits.</summary>
        private static string SavesAfter(TestPlayer player, int waits)
        {
            // Each pass runs show and stops early once the online save appears; the 10 ms sleep
            // adds real time for the network answer. The list is shown once more to build the
            // return value.
            for (int wait = 0; wait < waits && !player.Run($"show {Main}SaveListUI").Contains("Partie en ligne"); wait++)
            {
                player.Run("wait 0.1");
                System.Threading.Thread.Sleep(10);
            }
            return player.Run($"show {Main}SaveListUI");
        }

        [Fact]
        public void OnlineAScenarioOnAnUploadedParcelIsListedAndANewGameDownloadsItsParcel()
        {
            using (var uploader = new TestPlayer("ParcelUploader"))
            {
                // Renames the Mountain plot and its data folder so the upload carries a
                // recognisable name. The uploader's canvas must then list an entry with ":
                // Colline", within 100 waits.
                File.Move("Data/Plots/Mountain.json", "Data/Plots/Colline.json");
                Directory.Move("Data/Plots/Mountain.data", "Data/Plots/Colline.data");
                uploader.Run("click Canvas/ParcelUploader/ConnectButton");
                TestLms.SignIn(uploader);
                uploader.Run("click Canvas/ParcelUploader/UploadButton");
                for (int wait = 0; wait < 100 && !uploader.Run("show Canvas").Contains(": Colline"); wait++)
                {
                    uploader.Run("wait 0.1");
                }
            }
            using (var editor = new TestPlayer("ScenarioEditor"))
            {
                editor.Run("click Canvas/LoginPanel/ConnectButton");
                TestLms.SignIn(editor);
                editor.Run("click Canvas/LoginPanel/OnlineAccessButton");
                editor.Run("click Canvas/ScenarioListPanel/CreateScenarioButton");
                const string parameters = "Canvas/ScenarioEditionPanel/ParameterPanel/";
                editor.Run($"type {parameters}TitleField Sur la colline");
                string options = editor.Run($"show {parameters}ParcelDropdown");
                // The dropdown text after "of " is split on ", " into option labels. FindLastIndex
                // takes the last label with Colline when several match.
                int colline = options.Substring(options.IndexOf("of ")).Split(", ").ToList().FindLastIndex(o => o.Contains("Colline"));
                editor.Run($"choose {parameters}ParcelDropdown {colline}");
                editor.Run("click Canvas/ScenarioEditionPanel/SaveScenarioButton");
            }

            using var player = new TestPlayer("LoginMenu");
            SignIn(player, TestLms.Email, TestLms.Password);
            string scenarios = player.Run($"show {Main}ScenarioListUI");
            // Splitting on the clone name gives one more piece than there are clones before the
            // title, and the title sits under the last of them. For example, a title under the
            // third toggle leaves 3 clone names before it, which gives 4 pieces and index 2.
            int index = scenarios.Substring(0, scenarios.LastIndexOf("Sur la colline")).Split("ScenarioToggle(Clone)").Length - 2;
            player.Run($"click {Main}ScenarioListUI/ScenarioToggleParent/ScenarioToggle(Clone)[{index}]");
            player.Run($"click {Main}NewGameButton");

            Assert.Equal("Simulator", player.Run("scene"));
            // The downloaded parcel is the renamed Mountain plot, so it loads with the same 384
            // trees.
            Assert.Equal(384, EdenInterface.GroupSize(EdenParcelManager.TreeGroup()));
            Assert.DoesNotContain(player.Logs, l => l.StartsWith("[Exception]"));
            // Starting the game does not leave a Data/Plots/Colline folder behind.
            Assert.False(Directory.Exists("Data/Plots/Colline"));
        }
    }
}
