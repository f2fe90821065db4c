/*
 * Checks the client's menu in-process. The option toggles and typed name must survive a restart of
 * the engine loop. The chosen skin must reach another player through the server. The geolocation
 * helper must pick the right server from a list. Options is the options screen as Screen prints
 * it, with {0} for the toggles that start on and {1} for spring dash, which starts off, so one
 * string checks both the default and the flipped state.
 */
using System.Linq;
using Client;
using Client.Menu;
using Common;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    public sealed class ClientMenuTests : GameTest
    {
        const string Options = "toggle playerNames: {0}\ntoggle graphicsQuality: {0}\ntoggle showSpeedTrails: {0}\ntoggle springDashMode: {1}\ntoggle mobileInputToggle: {0}\n";

        [Fact]
        public void Menu()
        {
            StartClient();
            Device("click optionsButton");
            Assert.Contains(string.Format(Options, "on", "off"), Screen());
            foreach (var toggle in new[] { "playerNames off", "graphicsQuality off", "showSpeedTrails off", "springDashMode on", "mobileInputToggle off" })
                Device("toggle " + toggle);
            Device("key Escape");
            Assert.DoesNotContain("toggle", Screen());
            Device("type nameField Zed");
            Device("click playButton");
            Device("quit");

            // A reset and a fresh StartClient stand in for a relaunch, so what shows next comes
            // from saved settings.
            EngineLoop.Reset();
            StartClient();
            Assert.Contains("input nameField: Zed", Screen());
            Device("click optionsButton");
            Assert.Contains(string.Format(Options, "off", "on"), Screen());
            Device("click optionsBackButton");
            Assert.Contains("button optionsButton", Screen());
            Assert.DoesNotContain("toggle", Screen());
        }

        [Fact]
        public void Skins()
        {
            using (new ServerProcess())
            {
                StartClient();
                Device("click skinButton");
                Device("click skinPrevButton");
                Assert.Contains("skinTypeText: Venezuela", Screen());
                Device("click skinNextButton");
                Device("click skinNextButton");
                Assert.Contains("skinTypeText: Argentina", Screen());
                Device("key Escape");
                Assert.Contains("button playButton", Screen());
                // With startClient false, PlayAs reuses this client, so the skin just chosen goes
                // with the join.
                ClientWorldTests.PlayAs("Zed", startClient: false);
                var peer = new Peer();
                peer.Join("Peer");
                Assert.True(StepUntil(() => peer.Has<PlayerConnectMessage>(m => m.playerName == "Zed")));
                // A second connection sees Zed's connect message, and it carries the chosen skin.
                Assert.Equal(SkinType.Argentina, peer.All<PlayerConnectMessage>().First(m => m.playerName == "Zed").skinType);
            }
        }

        static ServerAddress? BestOf(params ServerAddress[] options)
        {
            ServerAddress? best = null;
            // The best server comes back through a callback. If none arrives within 3000 frames,
            // best stays null and null is returned.
            GeolocationHelper.GetBestServer(MenuController.instance, options, address => best = address);
            StepUntil(() => best != null, 3000);
            return best;
        }

        // a host under .invalid (RFC 2606) never resolves, so it answers no ping
        [Fact]
        public void BestServer()
        {
            StartClient();
            Assert.Equal("127.0.0.1", MenuController.instance.Get<string>("_serverIp"));
            // The client starts pointed at the local test server.
            Assert.Equal(Port, MenuController.instance.Get<int>("_serverPort"));
            Assert.Equal("127.0.0.1", BestOf(new ServerAddress("a.invalid", 1), new ServerAddress("127.0.0.1", Port))?.serverIp);
        }

        [Fact]
        public void BestServerIsTheFirstWhenNoneAnswers()
        {
            StartClient();
            // With both hosts unreachable, the first address in the list is the answer.
            Assert.Equal("a.invalid", BestOf(new ServerAddress("a.invalid", 1), new ServerAddress("b.invalid", 2))?.serverIp);
        }
    }
}
