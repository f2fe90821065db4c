using System;
using System.Collections.Generic;
using System.Linq;
using Client;
using Common;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    public sealed class ClientWorldTests : GameTest
    {
        /// <summary>The menu's Play with the given name, until the local player is in the world.</summary>
        internal static IPlayer PlayAs(string name, bool startClient = true)
        {
            if (startClient) StartClient();
            Device("type nameField " + name);
            Device("click playButton");
            // Waits only for the local player, not for server updates or the HUD.
            Assert.True(StepUntil(() => ClientController.instance.localPlayer != null, 3000), Screen());
            return ClientController.instance.localPlayer;
        }

        [Fact]
        public void Play()
        {
            using (new ServerProcess())
            {
                var local = PlayAs("Zed");
                Assert.True(local.isLocal);
                Assert.Equal("Zed", local.playerName);
                Assert.True(StepUntil(() => Screen().Contains("pacemen alive") && Screen().Contains("button DashButton") && !Screen().Contains("playButton")), Screen());
            }
        }

        [Fact]
        public void PlayWithoutServer()
        {
            StartClient();
            var client = ClientController.instance;
            // A short disconnect timeout, applied by initialising the network again, makes the
            // failed connect show soon.
            client.Set("_disconnectTimeout", 500u).InitializeNetwork();
            Device("click playButton");
            Assert.True(StepUntil(() => Screen().Contains("Could not connect"), 3000), Screen());

            // the server comes up; back from a long pause the menu reconnects, and Play plays
            using (new ServerProcess())
            {
                // Each 600 ms pause passes the 0.5 s limit, so each resume reconnects; the loop
                // tries up to ten times until Ready shows.
                MobileLifeCycle.instance.Set("_maxUnfocusedTime", 0.5f);
                for (int i = 0; i < 10 && !Screen().Contains("connectMessageText: Ready"); i++)
                {
                    Device("pause");
                    System.Threading.Thread.Sleep(600);
                    Device("resume");
                    StepUntil(() => Screen().Contains("Ready") || Screen().Contains("Could not connect"), 1000);
                }
                Device("click playButton");
                Assert.True(StepUntil(() => client.localPlayer != null, 3000), Screen());
            }
        }

        [Fact]
        public void World()
        {
            using (new ServerProcess())
            {
                PlayAs("Zed");
                var client = ClientController.instance;
                // Looked up anew on each call: a remote player that is alive, shown, and has had
                // at least one update.
                Func<IPlayer> other = () => client.players.Values.FirstOrDefault(p => !p.isLocal && p.active && !p.isDead && p.lastUpdate > 0);
                Assert.True(StepUntil(() => other() != null && PointManager.instance.points.Count > 0 && PowerManager.instance.powers.Count > 0, 8000));
                var remote = other();
                var at = remote.position;
                // The position changes only through updates from the server.
                Assert.True(StepUntil(() => remote.position != at, 3000));

                // out of updates for longer than the threshold: hidden; updates again: back (those still alive and in view)
                client.Set("_networkActive", false);
                EngineLoop.Step(200);
                Assert.False(remote.active);
                client.Set("_networkActive", true);
                // Fetched again, because the player shown again may be a different one.
                Assert.True(StepUntil(() => (remote = other()) != null, 3000));

                // a dash shows its trail, a death its splash (the messages the server sends; when is not ours to pick)
                Handle(new PlayerStartDashMessage { playerId = remote.playerId });
                Assert.True(remote.gameObject.GetComponent<PlayerAnimator>().Get<bool>("_dashing"));
                // The trail runs as a child of the dashing player.
                Assert.Contains(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), p => p.name.StartsWith("DashTrail") && p.isPlaying && p.transform.parent == remote.transform);
                Handle(new PlayerEatenMessage { playerId = remote.playerId, position = remote.position, eatenType = EatenType.Obstacle });
                Assert.True(remote.isDead);
                // The splash plays where the player died.
                Assert.Contains(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), p => p.name.StartsWith("DeathSplash") && p.isPlaying && (Vector2)p.transform.position == remote.position);

                // a leaver goes
                var peer = new Peer();
                byte id = peer.Join("Leaver").playerId;
                Assert.True(StepUntil(() => client.GetPlayer(id) != null));
                // The peer's disconnect removes its player from the client.
                peer.Disconnect();
                Assert.True(StepUntil(() => client.GetPlayer(id) == null));
            }
        }

        // The server resends what is in view: a point or power already shown is not spawned again, an older player update is dropped.
        [Fact]
        public void RepeatedAndStaleUpdatesChangeNothing()
        {
            StartClient();
            var at = new Vector2(1.5f, 2.5f);
            int points = PointManager.instance.points.Count;
            for (int i = 0; i < 2; i++)
                Handle(new PointUpdateMessage { data = new List<PointData> { new PointData { type = PointType.Basic, position = at } } });
            Assert.Equal(points + 1, PointManager.instance.points.Count);
            foreach (var life in new[] { 5f, 3f })
                Handle(new PowerUpdateMessage { data = new List<PowerData> { new PowerData { type = PowerType.SpeedUp, position = at, lifeLeft = life } } });
            Assert.Equal(3f, Assert.Single(PowerManager.instance.powers).Value.power.lifeLeft, 2);

            Handle(new PlayerConnectMessage { playerId = 7, playerName = "Bob", playerPosition = at });
            foreach (var time in new[] { 2f, 3f, 1f })
                Handle(new PlayerUpdateMessage { data = new List<PlayerUpdateData> { new PlayerUpdateData { playerId = 7, position = at, timestamp = time } } });
            Assert.Equal(3f, ClientController.instance.GetPlayer(7).sync.last.timestamp);
        }

        // Obstacles and the players' prediction run on the server's clock as the client reckons it (timeCompensation).
        [Fact]
        public void ClockFollowsTheServer()
        {
            using (new ServerProcess())
            {
                StartClient();
                EngineLoop.Step(300); // the client's clock 5 s ahead of the server's
                var peer = new Peer();
                peer.Join("Peer");
                Device("click playButton");
                // The reply carries the server's time, which is the reference for the check below.
                peer.Send(new TimestampMessage());
                // frames at their real pace from here, so that the stepped clock keeps with the server's
                for (int i = 0; i < 300 && !(peer.Has<TimestampMessage>() && ClientController.instance.localPlayer != null); i++)
                {
                    EngineLoop.Step(1);
                    System.Threading.Thread.Sleep(16);
                }
                float server = peer.All<TimestampMessage>().Last().serverTime;
                // Client time plus the compensation must land within half a second of the server's
                // time.
                Assert.InRange(Time.timeSinceLevelLoad + ClientController.instance.timeCompensation, server - 0.5f, server + 0.5f);
            }
        }
    }
}
