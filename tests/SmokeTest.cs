using System.Linq;
using Common;
using Server;
using Xunit;

namespace Tests
{
    public sealed class SmokeTest : GameTest
    {
        [Fact]
        public void Join()
        {
            StartServer();
            var peer = new Peer();
            var start = peer.Join("  Alice  ");
            Assert.True(start.playerId > 0);
            Assert.Equal("Alice", ServerController.instance.GetPlayer(start.playerId).playerName);
        }
    }
}
namespace Tests
{
    public sealed class ClientSmokeTest : GameTest
    {
        [Fact]
        public void Play()
        {
            using (var server = new ServerProcess())
            {
                StartClient();
                Device("type nameField Bob");
                Device("click playButton");
                Assert.True(StepUntil(() => Screen().Contains("pacemen alive"), 3000), Screen());
            }
        }
    }
}
