/*
 * Runs scenes through TestPlayer with text commands and checks the log lines and widget
 * descriptions they give back, while a parcel file or the Data/Plots folder is moved aside between
 * commands so the scene meets that data missing and then present again.
 */
using System.IO;
using Xunit;

namespace MisaRia.Tests
{
    public class EdenTests
    {
        [Fact]
        public void TestNewEdenLoadsTheParcelOnF1AndReportsAMissingOne()
        {
            using var player = new TestPlayer("TestNewEden");

            player.Run("key F1");
            Assert.Contains("[Log] Load parcel : True", player.Logs);

            // With tiny_0 renamed, the second F1 finds no parcel file, so it has to add a False
            // line.
            File.Move(Path.Combine("Data", "RecentJS", "tiny_0"), Path.Combine("Data", "RecentJS", "tiny_0.moved"));
            player.Run("key F1");
            Assert.Contains("[Log] Load parcel : False", player.Logs);
        }

        [Fact]
        public void ParcelUploaderShowsAFailedSignInAndEnablesItsUploadForALocalParcelOnly()
        {
            // A one-second sign-in timeout followed by 1.5 s of real sleep lets the connection
            // attempt run out before the status text is read.
            using (var late = new TestPlayer("ParcelUploader", signInTimeoutSeconds: 1))
            {
                late.Run("click Canvas/ParcelUploader/ConnectButton");
                System.Threading.Thread.Sleep(1500);
                late.Run("wait 0.5");
                Assert.Contains("[text: \"Disconnected\"]", late.Run("show Canvas/ParcelUploader/ConnectionStatusText"));
            }

            using var player = new TestPlayer("ParcelUploader");
            Directory.Move(Path.Combine("Data", "Plots"), "Plots");
            player.Run("click Canvas/ParcelUploader/ConnectButton");
            TestLms.SignIn(player);
            Assert.Contains("not interactable", player.Run("show Canvas/ParcelUploader/UploadButton"));

            // Directory.Delete without recursion throws unless the folder is empty, so the
            // Data/Plots folder present again by now must be empty before the original is moved
            // back.
            Directory.Delete(Path.Combine("Data", "Plots"));
            Directory.Move("Plots", Path.Combine("Data", "Plots"));
            player.Run("click Canvas/ParcelUploader/RefreshButton");
            Assert.DoesNotContain("not interactable", player.Run("show Canvas/ParcelUploader/UploadButton"));

            Directory.Move(Path.Combine("Data", "Plots"), "Plots");
            player.Run("click Canvas/ParcelUploader/RefreshButton");
            Assert.Contains("not interactable", player.Run("show Canvas/ParcelUploader/UploadButton"));
        }
    }
}
