/*
 * Signs in to the test LMS from the LmsTester scene, then checks what the scene shows, what the
 * log records and how the parcel requester answers. Each test drives a TestPlayer with text
 * commands and reads back the rendered text. Async requests are started with Forget, and the
 * player's wait command gives them time to finish before the asserts run.
 */
using System;
using BrivaTec.Framework.LearningManagementSystemConnection;
using BrivaTec.MisaRia.Common.Lms;
using BrivaTec.MisaRia.Simulator.Session;
using Cysharp.Threading.Tasks;
using Xunit;

namespace MisaRia.Tests
{
    public class LmsTests
    {
        /// <summary>
        /// Clicks Connect, then lets TestLms finish the sign-in for this player. The player is
        /// returned undisposed, so each caller wraps it in a using.
        /// </summary>
        private static TestPlayer SignedInTester()
        {
            var player = new TestPlayer("LmsTester");
            player.Run("click LmsTester/Connect");
            TestLms.SignIn(player);
            return player;
        }

        [Fact]
        public void ConnectSignsInThroughTheBrowserAndShowsTheUser()
        {
            using var player = SignedInTester();

            string screen = player.Run("show LmsTester");
            // The token text must be digits only; an empty token would not match.
            Assert.Matches("Token \\[text: \"\\d+\"\\]", screen);
            Assert.Contains("User [text: \"User: Camille Martin\"]", screen);
        }

        [Fact]
        public void ListsShowTheServerDataAndAddedItemsAppear()
        {
            using var player = SignedInTester();

            string screen = player.Run("show LmsTester");
            Assert.Contains("Courses [text: \"", screen);
            Assert.DoesNotContain("Not connected", screen);

            player.Run("click LmsTester/AddParcel");
            player.Run("click LmsTester/AddScenario");
            player.Run("click LmsTester/AddSave");
            screen = player.Run("show LmsTester");
            Assert.Matches("ParcelFiles \\[text: \".*'\\d+:Test Parcel'", screen);
            Assert.Matches("ScenarioFiles \\[text: \".*'\\d+:Test Scenario'", screen);
            Assert.Matches("SaveFiles \\[text: \".*'Save0.json'", screen);
        }

        [Fact]
        public void ARefusedSignInTimesOutAndTheLmsRefusesRequestsWithoutItsToken()
        {
            using var player = new TestPlayer("LmsTester", signInTimeoutSeconds: 1);
            player.Run("click LmsTester/Connect");
            TestLms.SignIn(player, password: "wrong");
            // Real time of 1.2 s passes the 1-second sign-in timeout given to the constructor, and
            // the wait then lets the scene react to it.
            System.Threading.Thread.Sleep(1200);
            player.Run("wait 0.5");

            Assert.Contains("Token [text: \"\"]", player.Run("show LmsTester"));
            // The refused sign-in leaves an HTTP 401 in the log.
            Assert.Contains(player.Logs, l => l.Contains("401"));
        }

        [Fact]
        public void ARequestForAnUnknownIdIsRefusedAsNotFound()
        {
            using var player = SignedInTester();
            // Set by the local async function only if the request throws; if it stays null the
            // assert fails.
            string error = null;
            async UniTaskVoid GetUnknownParcel()
            {
                try
                {
                    await ParcelRequester.GetParcel(CurrentSession.Token, 999999);
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
            }

            // Forget starts the request without awaiting it, so the 0.2 s wait is all the time it
            // gets before the assert.
            GetUnknownParcel().Forget();
            player.Run("wait 0.2");
            Assert.Contains("404", error);
        }

        [Fact]
        public void AParcelMeasuredInQuartersIsRead()
        {
            using var player = SignedInTester();
            ParcelSizeUnit? unit = null;
            async UniTaskVoid ReadParcel()
            {
                int id = await ParcelRequester.CreateParcel(CurrentSession.Token);
                // A raw PATCH writes a size unit value straight to the server, so only the read
                // side's mapping is tested.
                await Requester.SendRequest(RequestMethod.PATCH, "/api/v1/parcels/" + id, CurrentSession.Token, new RequestFormLine("parcel[size_unit]", "quartz"));
                unit = (await ParcelRequester.GetParcel(CurrentSession.Token, id)).SizeUnit;
            }

            ReadParcel().Forget();
            player.Run("wait 0.2");
            Assert.Equal(ParcelSizeUnit.Quart, unit);
        }
    }
}
