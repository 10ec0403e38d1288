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

            File.Move(Path.Combine("Data", "RecentJS", "tiny_0"), Path.Combine("Data", "RecentJS", "tiny_0.moved"));
            player.Run("key F1");
            Assert.Contains("[Log] Load parcel : False", player.Logs);
        }
    }
}
