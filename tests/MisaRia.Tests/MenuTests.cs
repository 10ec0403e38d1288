using System.IO;
using Xunit;

namespace MisaRia.Tests
{
    public class MenuTests
    {
        private const string Login = "Canvas/LoginMenu/";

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
    }
}
