/*
 * Checks the server's periodic broadcasts, bot upkeep, removal of players, shutdown and restart
 * scheduling. Run advances frames at 60 per second of game time and then sleeps so loopback
 * datagrams can arrive. Skip moves the game clock forward directly, letting timers fire without
 * running every frame between. Arrivals records the game time each message was first seen over a
 * window, and MeanInterval turns those times into an average gap. Kill reproduces an obstacle
 * death after switching off start invulnerability.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Common;
using Host;
using Server;
using Server.AI;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The server's scoreboard and minimap, random bots, leaving, shutdown, restarter.</summary>
    public sealed class ServerLifecycleTests : GameTest
    {
        static IPlayer Player(byte id) => ServerController.instance.GetPlayer(id);

        static int PlayerCount => ServerController.instance.players.Count;

        /// <summary>Runs the given seconds of game time, then lets loopback datagrams land.</summary>
        static void Run(float seconds)
        {
            // Sixty frames per game second; the sleep is wall time for datagrams to land.
            EngineLoop.Step(Mathf.RoundToInt(seconds * 60f));
            Thread.Sleep(100);
        }

        /// <summary>Moves the game clock on at once, as if that long had passed, then runs a frame.</summary>
        static void Skip(float seconds)
        {
            // Time and fixed time both move, then one frame runs so timers see the jump.
            Time._time += seconds;
            Time._fixedTime += seconds;
            Run(1f / 60f);
        }

        /// <summary>Arrival game times of the messages over the given seconds, polling every frame.</summary>
        static ILookup<Type, float> Arrivals(Peer peer, float seconds)
        {
            var times = new List<(Type, float)>();
            // Clearing received makes the count of recorded times line up with the message index.
            peer.received.Clear();
            StepUntil(() =>
            {
                // Messages beyond those already recorded are stamped with this frame's Time.time.
                times.AddRange(peer.All<DataMessage>().Skip(times.Count).Select(m => (m.GetType(), Time.time)).ToList());
                return false;
            }, Mathf.RoundToInt(seconds * 60f));
            return times.ToLookup(t => t.Item1, t => t.Item2);
        }

        static float MeanInterval(IEnumerable<float> times)
        {
            var list = times.ToList();
            Assert.True(list.Count >= 2, list.Count.ToString());
            // The gap from first to last over the number of gaps; arrivals at 1, 2, 3 and 4 give 3
            // / 3 = 1.
            return (list.Last() - list.First()) / (list.Count - 1);
        }

        /// <summary>Kills a player as an obstacle does, past its start invulnerability.</summary>
        static void Kill(IPlayer player)
        {
            // Start invulnerability is switched off first, or the obstacle hit would not kill.
            player.gameObject.GetComponent<PlayerControllerBase>().Set("_startInvulnerability", 0f);
            player.Eaten(player.position, EatenType.Obstacle);
            Assert.True(player.isDead);
        }

        [Fact]
        public void Scoreboard_HighestScorer_Minimap_SentAtTheirRates()
        {
            StartServer();
            var peer = new Peer();
            var id = peer.Join("Alice").playerId;
            // Five thousand points put Alice first on the board and make her the record holder.
            Player(id).points = 5000;
            var arrivals = Arrivals(peer, 4.5f);
            // A scoreboard about every second and a minimap about every two; 4.5 seconds gives at
            // least two of each.
            Assert.InRange(MeanInterval(arrivals[typeof(ScoreboardUpdateMessage)]), 0.9f, 1.1f);
            Assert.InRange(MeanInterval(arrivals[typeof(MinimapUpdateMessage)]), 1.8f, 2.2f);
            Assert.Contains(peer.All<ScoreboardUpdateMessage>(), m => m.items[0].playerId == id && m.items[0].points >= 5000);
            Assert.True(peer.Has<HighestScoreUpdateMessage>(m => m.playerName == "Alice" && m.playerPoints >= 5000));
            // Some minimap cell is nonzero, so the board is not blank.
            Assert.Contains(peer.All<MinimapUpdateMessage>(), m => m.cells.Any(c => c != 0));
        }

        [Fact]
        public void Scoreboard_LeavesOutTheDead_AndTheRecordStandsUntilBeaten()
        {
            StartServer();
            var a = new Peer();
            var idA = a.Join("A").playerId;
            var b = new Peer();
            var idB = b.Join("B").playerId;
            Player(idA).points = 5000;
            Player(idB).points = 4000;
            // A holds the record before dying.
            Assert.True(StepUntil(() => b.Has<HighestScoreUpdateMessage>(m => m.playerName == "A")));
            Kill(Player(idA));
            // Cleared, then just over a second of play brings a scoreboard sent after the death.
            b.received.Clear();
            Run(1.2f);

            var board = b.All<ScoreboardUpdateMessage>().Last();
            Assert.Equal(idB, board.items[0].playerId);
            // Only the first playerCount items are players; the dead A is not among them.
            Assert.DoesNotContain(board.items.Take(board.playerCount), item => item.playerId == idA);
            // B's 4000 does not beat A's 5000, so the record stays with A though A is dead.
            Assert.False(b.Has<HighestScoreUpdateMessage>(m => m.playerName == "B"));
            Assert.Equal("A", ScoreboardManager.instance.highestScorer.playerName);
        }

        [Fact]
        public void RandomBots_KeepTheirMinimum_AndADeadBotLeavesAfterItsDelay()
        {
            StartServer();
            AIManager.instance.Set("_botCount", 0);
            // as on a server just started, no connect message is pooled, so the bots' messages are not the spring-dash watcher's reused
            ((IDictionary<Type, Queue<DataMessage>>)typeof(MessagePool).GetField("_messages", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Remove(typeof(PlayerConnectMessage));
            var peer = new Peer();
            Assert.True(StepUntil(() => { peer.Poll(); return peer.connected; }));
            // The watcher joins with SpringDash; the bots' connect messages checked below have to
            // carry Default.
            peer.Send(new PlayerNameMessage { playerName = "Watcher", dashMode = DashMode.SpringDash });
            Assert.True(StepUntil(() => ServerController.instance.players.Values.Any(p => p.playerName == "Watcher")));
            // Three above the players now in.
            int minimum = PlayerCount + 3;
            BotPlayerManager.instance.Set("_minBotPlayers", minimum);
            Assert.True(StepUntil(() => PlayerCount == minimum, 400));
            // The watcher hears of every other player, minimum - 1.
            Assert.True(StepUntil(() => peer.All<PlayerConnectMessage>().Count() >= minimum - 1));
            Assert.All(peer.All<PlayerConnectMessage>(), m => Assert.Equal(DashMode.Default, m.dashMode));
            // Two more seconds bring no extra bot.
            Run(2f);
            Assert.Equal(minimum, PlayerCount);

            // The last live bot with a BotPlayerController.
            var bot = ServerController.instance.players.Values.Last(p => p.isBot && !p.isDead && p.gameObject.GetComponent<BotPlayerController>() != null);
            var botId = bot.playerId;
            Kill(bot);
            // The dead bot is still there after 4.8 seconds and gone after 5.2, so its leave delay
            // lies in between.
            Skip(4.8f);
            Assert.Same(bot, Player(botId));
            Skip(0.4f);
            Assert.Null(Player(botId));
            // Its leaving is sent to the watcher.
            Assert.True(peer.Has<PlayerDisconnectPackMessage>(m => m.data.Contains(botId)));
            int left = PlayerCount;
            // A new bot comes within 90 steps to restore the minimum.
            Assert.True(StepUntil(() => PlayerCount > left, 90));
        }

        [Fact]
        public void Leaving_ByMessageOrDroppedConnection_RemovesThePlayerAndTellsTheOthers()
        {
            StartServer();
            var stay = new Peer();
            var idStay = stay.Join("Stay").playerId;
            var quit = new Peer();
            var idQuit = quit.Join("Quit").playerId;
            var drop = new Peer();
            var idDrop = drop.Join("Drop").playerId;

            // One leaves by message, the other by dropping its connection.
            quit.Send(new PlayerDisconnectMessage());
            drop.Disconnect();
            Assert.True(StepUntil(() => stay.Has<PlayerDisconnectPackMessage>(m => m.data.Contains(idQuit))
                                        && stay.Has<PlayerDisconnectPackMessage>(m => m.data.Contains(idDrop))));
            Assert.Null(Player(idQuit));
            Assert.Null(Player(idDrop));
            // The one who quit is not sent its own disconnect.
            Assert.False(quit.Has<PlayerDisconnectPackMessage>(m => m.data.Contains(idQuit)));

            // the one who stays is untouched: still in the game and still sent to
            Assert.NotNull(Player(idStay));
            // A new scoreboard after clearing shows the server still sends to the one who stays.
            stay.received.Clear();
            Assert.True(StepUntil(() => stay.Has<ScoreboardUpdateMessage>()));
        }

        [Fact]
        public void Leaving_AConnectionThatNeverJoined_RemovesNoOne()
        {
            StartServer();
            var a = new Peer();
            var idA = a.Join("A").playerId;
            var b = new Peer();
            Assert.True(StepUntil(() => { b.Poll(); return b.connected; }));
            // A peer that connected but never sent a name drops; no player goes, and no disconnect
            // names id 0 or A.
            b.Disconnect();
            Run(1f);
            Assert.NotNull(Player(idA));
            Assert.False(a.Has<PlayerDisconnectPackMessage>(m => m.data.Contains(0) || m.data.Contains(idA)));
        }

        [Fact]
        public void Kick_OnlyPastTheSilenceLimit_AndAnyMessageBreaksTheSilence()
        {
            StartServer();
            var talker = new Peer();
            var idTalker = talker.Join("Talker").playerId;
            var quiet = new Peer();
            var idQuiet = quiet.Join("Quiet").playerId;
            var silent = new Peer();
            var idSilent = silent.Join("Silent").playerId;
            var server = ServerController.instance;
            float limit = server.Get<float>("_maxLastUpdatedTimeBeforeKick"), every = server.Get<float>("_connectionCheckerFrequency");

            // a check while none is past the limit; then the talker speaks; at the next check the limit and a second
            // have passed for the silent one, a moment less than the limit for the quiet one
            Player(idSilent).lastUpdate = Time.time;
            // Quiet's last update is set 1.5 seconds ahead of the silent one's.
            Player(idQuiet).lastUpdate = Time.time + 1.5f;
            // Say the limit is 10 and checks come every 1: this skip brings the silent one to 10,
            // not past; the one below brings it to 11 and quiet to 9.5.
            Skip(limit + 1f - every);
            Assert.NotNull(Player(idSilent));
            // The talker's message resets its own silence before the check.
            talker.Send(new TimestampMessage());
            Assert.True(StepUntil(() => talker.Has<TimestampMessage>()));
            Skip(every);
            // The silent peer sees itself disconnected.
            Assert.True(StepUntil(() => { silent.Poll(); return silent.disconnected; }));
            Assert.Null(Player(idSilent));
            Assert.NotNull(Player(idTalker));
            Assert.NotNull(Player(idQuiet));
            Assert.True(StepUntil(() => talker.Has<PlayerDisconnectPackMessage>(m => m.data.Contains(idSilent))));

            // one whose connection the transport has already dropped goes all the same, and the next after it
            var quietConnection = ConnectionHandler.GetConnectionInfo(idQuiet);
            // The quiet connection is dropped at the transport first; the server still removes the
            // player once it is past the limit.
            Assert.True(UnityEngine.Networking.NetworkTransport.Disconnect(quietConnection.socketId, quietConnection.connectionId, out _));
            // Quiet goes past the limit, and by the next check the talker too, silent since its
            // timestamp.
            Skip(limit + every);
            Skip(every);
            Assert.Null(Player(idQuiet));
            Assert.Null(Player(idTalker));
        }

        [Fact]
        public void Shutdown_QuitSendsServerShutdownToEveryClient()
        {
            using (var server = new ServerProcess())
            {
                // the server program takes a moment to start: a peer that times out tries again, the first join waits longer
                Peer first = null;
                Assert.True(StepUntil(() =>
                {
                    // A peer that timed out is replaced by a new one.
                    if (first == null || first.disconnected) first = new Peer();
                    first.Poll();
                    return first.connected;
                }, 10000));
                first.Send(new PlayerNameMessage { playerName = "One" });
                // The first join is given up to 10000 steps.
                Assert.True(StepUntil(() => first.Has<PlayerStartMessage>(), 10000));
                var second = new Peer();
                second.Join("Two");

                // Quitting has to reach both joined clients as a ServerShutdownMessage.
                Assert.True(server.Quit());
                Assert.True(StepUntil(() => first.Has<ServerShutdownMessage>() && second.Has<ServerShutdownMessage>()));
            }
        }

        [Fact]
        public void ServerRestarter_InTheScene_ScheduleFollowsItsSettings()
        {
            StartServer();
            var restarter = UnityEngine.Object.FindObjectsOfType<ServerRestarter>().Single();
            // The restarter's thread is already running once the scene is up.
            Assert.True(restarter.Get<Thread>("_thread").IsAlive);

            // never the reboot: only the time it waits for
            restarter.Set("_days", 3).Set("_restartHour", 4);
            // TimeUntilRestart is private, so it is called through reflection.
            var timeUntilRestart = typeof(ServerRestarter).GetMethod("TimeUntilRestart", BindingFlags.NonPublic | BindingFlags.Instance);
            DateTime now;
            TimeSpan wait;
            // Repeats if the hour turns between reading now and computing the wait, so both belong
            // to the same hour.
            do
            {
                now = DateTime.Now;
                wait = (TimeSpan)timeUntilRestart.Invoke(restarter, null);
            } while (DateTime.Now.Hour != now.Hour);

            var at = now + wait;
            // With _days 3 and _restartHour 4, the restart falls four calendar days on at 4
            // o'clock, compared to the hour: from day 10 at 15:20 it is day 14 at 04:00.
            Assert.Equal(now.Date.AddDays(4).AddHours(4), at.Date.AddHours(at.Hour));
        }
    }
}
