using System.IO;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.Session;
using Xunit;

namespace MisaRia.Tests
{
    public class MenuTests
    {
        private const string Login = "Canvas/LoginMenu/";
        private const string Main = "Canvas/MainMenu/";
        private const string FirstScenario = Main + "ScenarioListUI/ScenarioToggleParent/ScenarioToggle(Clone)";
        private const string SaveMenu = "Canvas/PauseMenu/PauseMenuPanel/SaveMenu/";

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

            SignIn(player, "", "");
            Assert.Contains("StatusText [text: \"Identifiants incorrects.\"]", player.Run($"show {Login}StatusText"));

            File.WriteAllText(Path.Combine("MisaRia_Data", "StreamingAssets", "Settings.json"),
                "{ \"LmsUrl\": \"http://127.0.0.1:9\", \"LoginUrl\": \"http://127.0.0.1:9/api/v2-login.php\" }");
            SignIn(player, TestLms.Email, TestLms.Password);
            Assert.Contains("Connexion au serveur impossible", player.Run($"show {Login}StatusText"));
            Assert.Equal("LoginMenu", player.Run("scene"));
        }

        [Fact]
        public void OfflineANewGameOnAListedScenarioPlaysItWithItsPlot()
        {
            CurrentSession.Scenario = null;
            using var player = new TestPlayer("LoginMenu");
            player.Run($"click {Login}OfflineButton");
            Assert.Contains("UserNameText [text: \"Hors-ligne\"]", player.Run($"show {Main}"));
            Assert.Contains("TitleText [text: \"Scénario par défaut\"]", player.Run($"show {FirstScenario}"));

            player.Run($"click {FirstScenario}");
            player.Run($"click {Main}NewGameButton");

            Assert.Equal("Simulator", player.Run("scene"));
            Assert.Equal("Default.json", CurrentSession.Scenario.FileName);
            Assert.EndsWith("Mountain.json", CurrentSession.Save.ParcelFilePath);
            Assert.Equal(384, EdenInterface.GroupSize(EdenParcelManager.TreeGroup()));
        }

        [Fact]
        public void AManualSaveFromThePauseMenuIsListedAndLoadsItsPlot()
        {
            using var player = new TestPlayer("LoginMenu");
            player.Run($"click {Login}OfflineButton");
            player.Run($"click {FirstScenario}");
            player.Run($"click {Main}NewGameButton");
            player.Run("key Escape");
            player.Run($"type {SaveMenu}ManualSaveNameField Essai");
            player.Run($"click {SaveMenu}NewManualSaveButton");
            Assert.True(File.Exists("Data/Saves/Manual_Default_Essai/Save.json"));
            Assert.True(File.Exists("Data/Saves/Manual_Default_Essai/Plot.json"));

            player.Run("click Canvas/PauseMenu/PauseMenuPanel/MainMenuButton");
            player.Run($"click {FirstScenario}");
            Assert.Contains("NameText [text: \"Essai\"]", player.Run($"show {Main}SaveListUI"));
            player.Run($"double {Main}SaveListUI/SaveDataToggleParent/SaveDataToggle(Clone)");

            Assert.Equal("Simulator", player.Run("scene"));
            Assert.Equal("Essai", CurrentSession.Save.Name);
            Assert.Equal("Data/Saves/Manual_Default_Essai/Plot.json", CurrentSession.Save.ParcelFilePath);
        }
    }
}
