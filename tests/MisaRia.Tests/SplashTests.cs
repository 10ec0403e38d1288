/*
 * Starts the Splash scene through TestPlayer and checks its two paths. With the run-time files
 * copied, the canvas shows the loaded image and the log names where it came from. Without them, a
 * warning is logged. In both cases, waiting leads to the LoginMenu scene.
 */
using Xunit;

namespace MisaRia.Tests
{
    public class SplashTests
    {
        [Fact]
        public void SplashShowsTheJpegThenTheLoginMenu()
        {
            using var player = new TestPlayer("Splash");

            // show prints the object tree, so only a prefix of the image's description is matched.
            Assert.Contains("SplashImage [raw image: texture 64x36", player.Run("show Canvas"));
            Assert.Contains(player.Logs, l => l.StartsWith("[Log] Splash loaded from: "));

            // A command typed without its argument is refused, and the splash goes on
            Assert.Equal("wait: missing or wrong argument", player.Run("wait"));
            player.Run("wait 1.2");
            player.Run("key Space");
            player.Run("wait 1");
            Assert.Equal("LoginMenu", player.Run("scene"));
        }

        [Fact]
        public void WithoutJpegTheSplashWarnsAndGoesOn()
        {
            // Without run files the temp folder stays empty, so neither Splash.jpg nor
            // Settings.json exists.
            using var player = new TestPlayer("Splash", withRunFiles: false);

            Assert.Contains(player.Logs, l => l.StartsWith("[Warning] No splash JPEG found"));
            player.Run("wait 5");
            Assert.Equal("LoginMenu", player.Run("scene"));
        }
    }
}
