/*
 * Drives the server scene in-process through loopback clients: Peer over the game transport and
 * WsPeer over a WebSocket. Most tests start the server, clear out bots with NoBots, join players
 * with Joined, then set exact positions and facings with Place before stepping the engine loop.
 * The checks look at server state and at the messages each peer got. Place has to come after
 * joining, since a join puts the player at its own start, and it switches off points within 8
 * units so nothing is eaten by chance. WsPeer reads frames on a background task into a queue that
 * All drains on the test's thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Common;
using Host;
using Server;
using Server.AI;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The server's jobs through the host's server scene, driven by peers over loopback.
    public sealed class ServerJobTests : GameTest
    {
        static ServerController Server => ServerController.instance;
        static List<IPoint> AllPoints => PointManager.instance.points;

        // No bots come, those in leave: a quiet arena.
        static void NoBots()
        {
            // Both the bot minimum and the AI count go to zero so no bot comes; bots already in
            // are disconnected through the server and deactivated.
            BotPlayerManager.instance.Set("_minBotPlayers", 0);
            AIManager.instance.Set("_botCount", 0);
            // The bot list is copied first, so the loop does not walk the players dictionary while
            // bots are taken out of it.
            foreach (var bot in Server.players.Values.Where(p => p.isBot).ToList())
            {
                Server.HandlePlayerBotDisconnect(bot);
                bot.active = false;
            }
        }

        // A joined player, vulnerable at once.
        static IPlayer Joined(Peer peer, string name, DashMode dash = DashMode.Default)
        {
            // Zeroing _startInvulnerability makes the player eatable straight away, which the
            // combat tests need.
            var player = Server.GetPlayer(peer.Join(name, dashMode: dash).playerId);
            player.transform.GetComponent<PlayerControllerBase>().Set("_startInvulnerability", 0f);
            return player;
        }

        // Puts a player at a place facing a direction (degrees, 0 is up), with no point around it.
        static void Place(IPlayer player, Vector2 at, float degrees = 0f)
        {
            // Switching off the points within 8 units keeps the player from eating or growing
            // while a test watches it.
            foreach (var point in AllPoints.Where(p => (p.position - at).magnitude < 8f))
                point.active = false;
            player.position = at;
            // Degrees go to the byte rotation, rounded; a negative angle such as -90 wraps on the
            // cast to byte.
            player.rotation = (byte)Mathf.RoundToInt(degrees * Constants.DegreeToRotation);
            // The transform is set from the rounded byte, not the raw degrees, so the two always
            // agree.
            player.transform.rotation = Quaternion.AngleAxis(player.rotation * Constants.RotationToDegree, Vector3.forward);
        }

        /// <summary>
        /// Only non-Basic points count, and Place cleared the area, so what is found near a spot
        /// was dropped there by a dash or a death.
        /// </summary>
        static IEnumerable<IPoint> DroppedNear(Vector2 at) => AllPoints.Where(p => p.type != PointType.Basic && (p.position - at).magnitude < 4f);

        [Fact]
        public void Join()
        {
            StartServer();
            // Waits for powers so that the later check that Bob was sent every power is not empty.
            StepUntil(() => PowerManager.instance.powers.Count > 0);
            // A preset record holder, so the newcomer's HighestScoreUpdate can be matched to known
            // values.
            ScoreboardManager.instance.Set("_highestScorer", new HighScorer { playerName = "Top", playerPoints = 5000 });
            var alice = new Peer();
            // The name has whitespace around it and is too long; Bob later gets it trimmed and cut
            // to 24 characters, "Alice Abernathy-Bellingh".
            var aliceId = alice.Join(" \t Alice Abernathy-Bellingham of Cornwall \r\n").playerId;
            // first in, first out: the others and the start come before any update queued after them
            Assert.All(alice.received.TakeWhile(m => !(m is PlayerStartMessage)), m => Assert.IsType<PlayerConnectMessage>(m));
            // The ids in the game before Bob joins; each has to reach him as a PlayerConnect.
            var inBefore = Server.players.Keys.ToList();

            using (var bob = new WsPeer())
            {
                // Bob joins over the WebSocket by sending only his name.
                bob.Send(new PlayerNameMessage { playerName = "Bob" });
                Assert.True(StepUntil(() => Server.players.Values.Any(p => p.playerName == "Bob")));
                var player = Server.players.Values.Single(p => p.playerName == "Bob");
                var at = player.position; // where it starts: it has not moved yet
                Assert.True(StepUntil(() => bob.Has<PlayerStartMessage>()));
                var start = bob.All<PlayerStartMessage>().Single();
                // The id and color index in Bob's start message match the server's player.
                Assert.Equal((player.playerId, player.playerColor.GetColorIndex()), (start.playerId, start.playerColor.GetColorIndex()));
                Assert.True(Near(at, start.position));
                Assert.True(StepUntil(() => !inBefore.Except(bob.All<PlayerConnectMessage>().Select(c => c.playerId)).Any()));
                Assert.Equal("Alice Abernathy-Bellingh", bob.All<PlayerConnectMessage>().Single(c => c.playerId == aliceId).playerName);
                // Bob is never sent a connect message about himself.
                Assert.False(bob.Has<PlayerConnectMessage>(c => c.playerId == start.playerId));
                Assert.True(bob.Has<HighestScoreUpdateMessage>(h => h.playerName == "Top" && h.playerPoints == 5000));
                // Every live power's key has to be covered by some PowerUpdate Bob got.
                Assert.True(StepUntil(() => PowerManager.instance.powers.Keys.All(k => bob.All<PowerUpdateMessage>().Any(m => m.data.Any(d => Near(d.position, k))))));
                // Alice in turn hears of Bob, with his name and his start position.
                Assert.True(StepUntil(() => alice.Has<PlayerConnectMessage>(c => c.playerId == start.playerId && c.playerName == "Bob" && c.playerPosition == start.position)));
            }
        }

        /// <summary>
        /// Positions count as the same within 0.05 units.
        /// </summary>
        static bool Near(Vector2 a, Vector2 b) => (a - b).magnitude < 0.05f;

        /// <summary>
        /// Widens a rect by the amount on each side; a negative amount shrinks it, so width 20
        /// grown by -1 becomes 18.
        /// </summary>
        static Rect Grown(Rect r, float by) => new Rect(r.x - by, r.y - by, r.width + 2 * by, r.height + 2 * by);

        [Fact]
        public void TimeSync()
        {
            StartServer();
            var peer = new Peer();
            // Only connects, with no name sent: the timestamp exchange works before a join.
            Assert.True(StepUntil(() => { peer.Poll(); return peer.connected; }));
            peer.Send(new TimestampMessage { clientTime = 1.5f });
            Assert.True(StepUntil(() => peer.Has<TimestampMessage>()));
            var answer = peer.All<TimestampMessage>().Single();
            // The client's time comes back unchanged next to the server's own stamp, which has to
            // lie between 0.03 and the current level time.
            Assert.Equal(1.5f, answer.clientTime);
            Assert.InRange(answer.serverTime, 0.03f, Time.timeSinceLevelLoad);
        }

        [Fact]
        public void SteeringAndMovement()
        {
            StartServer();
            NoBots();
            var peer = new Peer();
            var player = Joined(peer, "Steerer");
            Place(player, new Vector2(-20f, -20f));
            // Rotation 64 turns the player toward negative x; within 200 steps velocity x falls
            // below -1.9.
            peer.Send(new PlayerRotationMessage { rotation = 64 });
            Assert.True(StepUntil(() => player.sync.velocity.x < -1.9f, 200));
            var at = player.position;
            // Peers have to see the move too, as update data more than one unit left of the noted
            // position.
            Assert.True(StepUntil(() => peer.Has<PlayerUpdateMessage>(m => m.data.Any(d => d.playerId == player.playerId && d.position.x < at.x - 1f))));

            // Spinning: the frame the rotation message comes, the spin goes on instead.
            player.powers.spinning = true;
            // lastUpdate moves when the server takes a message from this player, so its change
            // marks the frame the rotation message arrived.
            float seen = player.lastUpdate;
            peer.Send(new PlayerRotationMessage { rotation = (byte)(player.rotation + 128) });
            byte before = 0;
            // One step at a time, up to 300, noting the rotation just before each step, until
            // lastUpdate moves.
            for (int i = 0; i < 300 && player.lastUpdate == seen; i++)
            {
                before = player.rotation;
                StepUntil(() => false, 1);
            }
            Assert.NotEqual(seen, player.lastUpdate);
            // On that frame rotation advanced by the spin step alone, not the requested half turn;
            // the byte sum wraps as the rotation does.
            Assert.Equal((byte)(before + PlayerPowers.spinningSpeed), player.rotation);
        }

        [Fact]
        public void ViewFiltersUpdatesAndDashes()
        {
            StartServer();
            NoBots();
            Peer a = new Peer(), b = new Peer();
            IPlayer pa = Joined(a, "A"), pb = Joined(b, "B");
            // Opposite corners, out of each other's view.
            Place(pa, new Vector2(-30f, -30f));
            Place(pb, new Vector2(30f, 30f));
            float placed = Time.timeSinceLevelLoad;
            // Only entries stamped after the placing count, so updates from before the move are
            // left out.
            Func<IEnumerable<byte>> ids = () => a.All<PlayerUpdateMessage>().SelectMany(m => m.data).Where(d => d.timestamp > placed).Select(d => d.playerId);
            // More than three fresh entries have come and none is about B.
            Assert.True(StepUntil(() => ids().Count() > 3));
            Assert.DoesNotContain(pb.playerId, ids());

            // A's own dash start reaches A, but ten steps on it still has not reached B, who
            // cannot see A.
            a.Send(new PlayerMouseDownMessage());
            Assert.True(StepUntil(() => a.Has<PlayerStartDashMessage>()));
            StepUntil(() => false, 10);
            Assert.False(b.Has<PlayerStartDashMessage>());

            // B moved 0.4 of a view width to A's right is inside A's view, and now appears in A's
            // updates.
            Place(pb, pa.position + new Vector2(pa.viewRect.width * 0.4f, 0f));
            Assert.True(StepUntil(() => a.Has<PlayerUpdateMessage>(m => m.data.Any(d => d.playerId == pb.playerId))));
        }

        [Fact]
        public void Dash()
        {
            StartServer();
            NoBots();
            Peer dasher = new Peer(), watcher = new Peer();
            IPlayer player = Joined(dasher, "Dasher"), other = Joined(watcher, "Watcher");
            Place(player, new Vector2(-30f, -30f));
            Place(other, new Vector2(-25f, -30f));
            // A thousand points give the dash something to spend.
            player.points = 1000;
            StepUntil(() => false, 5);
            // Cruising speed after five steps, the baseline for both checks below.
            float speed = player.sync.velocity.magnitude;

            dasher.Send(new PlayerMouseDownMessage());
            // The watcher, five units away, is told of the dash.
            Assert.True(StepUntil(() => watcher.Has<PlayerStartDashMessage>(m => m.playerId == player.playerId)));
            StepUntil(() => false, 30);
            // Dashing doubles the speed, to three decimals.
            Assert.Equal(2 * speed, player.sync.velocity.magnitude, 3);
            // Thirty steps of dashing cost between 50 and 300 points.
            Assert.InRange(player.points, 700, 950);
            var trail = AllPoints.Where(p => p.type != PointType.Basic).ToList();
            // The dropped trail holds 85 to 100 percent of what was spent; going from 1000 to 800
            // spends 200, so the trail holds 170 to 200.
            Assert.InRange(trail.Sum(p => p.points), 0.85 * (1000 - player.points), 1000 - player.points);
            // Facing up, every dropped point lies more than two units below the player.
            Assert.All(trail, p => Assert.True(p.position.y < player.position.y - 2f, "behind"));

            dasher.Send(new PlayerMouseUpMessage());
            Assert.True(StepUntil(() => watcher.Has<PlayerStopDashMessage>(m => m.playerId == player.playerId)));
            StepUntil(() => false, 5);
            // After the stop message speed returns to the baseline.
            Assert.Equal(speed, player.sync.velocity.magnitude, 3);
        }

        [Fact]
        public void SpringDashSlowsWhileHeldAndSpringsOnRelease()
        {
            StartServer();
            NoBots();
            var peer = new Peer();
            var player = Joined(peer, "Springer", DashMode.SpringDash);
            Place(player, new Vector2(-30f, -40f));
            StepUntil(() => false, 5);
            float speed = player.sync.velocity.magnitude;

            // A tap shorter than the threshold is no dash.
            peer.Send(new PlayerMouseDownMessage());
            // Down and up sent back to back are too short to dash: a stop message comes and speed
            // stays the same.
            peer.Send(new PlayerMouseUpMessage());
            Assert.True(StepUntil(() => peer.Has<PlayerStopDashMessage>()));
            StepUntil(() => false, 3);
            Assert.Equal(speed, player.sync.velocity.magnitude, 3);

            peer.Send(new PlayerMouseDownMessage());
            // Waits until the server sees the button held before counting the held time.
            Assert.True(StepUntil(() => player.sync.Get<bool>("_mouseDown")));
            StepUntil(() => false, 60);
            // Sixty steps held slow the player to between 35 and 90 percent of cruising speed.
            Assert.InRange(player.sync.velocity.magnitude, 0.35f * speed, 0.9f * speed);
            peer.Send(new PlayerMouseUpMessage());
            // The release springs past twice cruising speed, to exactly the sync's maxSpeed.
            Assert.True(StepUntil(() => player.sync.velocity.magnitude > 2 * speed));
            Assert.Equal(player.sync.maxSpeed, player.sync.velocity.magnitude, 3);
        }

        [Fact]
        public void Points()
        {
            StartServer();
            // A fresh map has 900 to 1000 Basic points, each worth 1 to 9, all inside the map
            // bounds.
            Assert.InRange(AllPoints.Count, 900, 1000);
            Assert.All(AllPoints, p => Assert.True(p.type == PointType.Basic && p.points >= 1 && p.points < 10 && Constants.mapBounds.Contains(p.position)));
            NoBots();
            // A one-second respawn so the eaten point's return can be awaited.
            PointManager.instance.Set("_respawnTimeInSeconds", 1f);
            var peer = new Peer();
            var player = Joined(peer, "Eater");
            Place(player, new Vector2(-25f, -25f));
            // Twenty steps at the first place let its points be sent; the next place is far from
            // it.
            StepUntil(() => false, 20);

            // Newly in view: all the points about the new place, each once.
            Place(player, new Vector2(25f, 20f));
            // The view is read after the move, so it covers the new place.
            var view = player.viewRect;
            // Messages already received are skipped, so only those sent after the move count.
            int seen = peer.All<PointUpdateMessage>().Count();
            StepUntil(() => false, 30);
            // Positions sent inside the view grown by 2 units; none may come twice.
            var sent = peer.All<PointUpdateMessage>().Skip(seen).SelectMany(m => m.data).Select(d => d.position).Where(Grown(view, 2f).Contains).ToList();
            Assert.Equal(sent.Count, sent.Distinct().Count());
            // Every point at least a unit inside the view has to have been sent.
            Assert.All(AllPoints.Where(p => Grown(view, -1f).Contains(p.position)), p => Assert.Contains(sent, s => Near(s, p.position)));

            // Placing again clears the spot just before the test point is spawned.
            Place(player, new Vector2(25f, 20f));
            player.points = 198;
            float speed = player.speed;
            var at = player.position + new Vector2(0f, 0.8f);
            // 0.8 units straight ahead of a player facing up.
            var point = PointManager.instance.Spawn(PointType.Basic, at, 5);
            Assert.True(StepUntil(() => !AllPoints.Contains(point), 10));
            // 198 points plus the 5 eaten give 203, and the player is then at level 2 and moves
            // faster.
            Assert.Equal((203, 2), (player.points, player.level));
            Assert.True(player.speed > speed);
            // With the one-second respawn, a Basic point comes back at the very same position
            // within 120 steps.
            Assert.True(StepUntil(() => AllPoints.Any(p => p.type == PointType.Basic && p.position == at), 120));
        }

        [Fact]
        public void PointEatenAndAnotherSpawnedAtOnceIsSent()
        {
            StartServer();
            NoBots();
            var peer = new Peer();
            var player = Joined(peer, "Viewer");
            Place(player, new Vector2(-25f, -25f));
            var manager = PointManager.instance;
            var first = manager.Spawn(PointType.DeathBasic, player.position + new Vector2(5f, 2f), 5);
            // The first point, in view, is sent.
            Assert.True(StepUntil(() => peer.Has<PointUpdateMessage>(m => m.data.Any(d => Near(d.position, first.position)))));
            // One point returned and another spawned at once: the second still has to be sent,
            // within 60 steps.
            manager.Return(first);
            var second = manager.Spawn(PointType.DeathBasic, player.position + new Vector2(-5f, 2f), 5);
            Assert.True(StepUntil(() => peer.Has<PointUpdateMessage>(m => m.data.Any(d => Near(d.position, second.position))), 60));
        }

        [Fact]
        public void CombatAndDeath()
        {
            StartServer();
            NoBots();
            Peer hunter = new Peer(), prey = new Peer();
            IPlayer eater = Joined(hunter, "Hunter"), eaten = Joined(prey, "Prey");
            // The hunter starts 0.9 below the prey, both facing up, so it runs into it.
            Place(eater, new Vector2(20f, -20.9f));
            Place(eaten, new Vector2(20f, -20f));
            eaten.points = 1000;
            Assert.True(StepUntil(() => eaten.isDead, 10));
            // Of the prey's 1000 points, 400 are dropped near the body.
            Assert.Equal(400, DroppedNear(eaten.position).Sum(p => p.points));
            Assert.False(eater.isDead);
            Assert.Equal(1, eater.killCount);
            // Both peers get a PlayerEaten with the Player type for the prey.
            foreach (var peer in new[] { hunter, prey })
                Assert.True(StepUntil(() => peer.Has<PlayerEatenMessage>(m => m.playerId == eaten.playerId && m.eatenType == EatenType.Player)));
        }

        [Fact]
        public void AShieldedPlayerIsNotEatenAndFaceToFaceBounces()
        {
            StartServer();
            NoBots();
            Peer a = new Peer(), b = new Peer();
            IPlayer pa = Joined(a, "A"), pb = Joined(b, "B");
            // B is invulnerable, so the setup that kills in CombatAndDeath leaves B alive and A
            // with no kill.
            pb.powers.invulnerable = true;
            Place(pa, new Vector2(20f, -20.9f));
            Place(pb, new Vector2(20f, -20f));
            StepUntil(() => false, 5);
            Assert.False(pb.isDead);
            Assert.Equal(0, pa.killCount);

            Place(pb, new Vector2(-20f, 30f));
            StepUntil(() => false, 2); // apart, so that they meet anew
            Place(pa, new Vector2(-20f, 20f));
            // Face to face 0.9 apart; within 20 steps A moves down and B up, and neither dies.
            Place(pb, new Vector2(-20f, 20.9f), 180f);
            Assert.True(StepUntil(() => pa.sync.velocity.y < 0f && pb.sync.velocity.y > 0f, 20));
            Assert.False(pa.isDead || pb.isDead);
        }

        [Fact]
        public void ObstacleAndMapEdgeKill()
        {
            StartServer();
            NoBots();
            Peer a = new Peer(), b = new Peer();
            IPlayer crash = Joined(a, "Crash"), edge = Joined(b, "Edge");
            // At x 49.9, with -90 degrees turning toward growing x, the opposite of the steering
            // test's turn.
            Place(edge, new Vector2(49.9f, 0f), -90f);
            // Crash is put on the first obstacle found.
            Place(crash, UnityEngine.Object.FindObjectsOfType<Obstacle>().First().position);
            Assert.True(StepUntil(() => crash.isDead && edge.isDead, 60));
            // An obstacle death drops points; a death at the map edge drops none.
            Assert.NotEmpty(DroppedNear(crash.position));
            Assert.Empty(DroppedNear(edge.position));
            // Each peer hears of the other's death, with the Map and Obstacle types.
            Assert.True(StepUntil(() => a.Has<PlayerEatenMessage>(m => m.playerId == edge.playerId && m.eatenType == EatenType.Map)
                && b.Has<PlayerEatenMessage>(m => m.playerId == crash.playerId && m.eatenType == EatenType.Obstacle)));
        }
    }

    // A raw client over WebSocket, as a browser build joins.
    public sealed class WsPeer : IDisposable
    {
        readonly ClientWebSocket _ws = new ClientWebSocket();
        /// <summary>
        /// Raw frames from the receive task; a concurrent queue because that task adds while the
        /// test thread takes.
        /// </summary>
        readonly ConcurrentQueue<byte[]> _raw = new ConcurrentQueue<byte[]>();
        /// <summary>
        /// Parsed messages, touched only on the test thread, through All.
        /// </summary>
        readonly List<DataMessage> _received = new List<DataMessage>();

        public WsPeer()
        {
            // Connects to the loopback port and blocks until connected.
            _ws.ConnectAsync(new Uri("ws://127.0.0.1:" + GameTest.Port + "/"), default).Wait();
            Task.Run(async () =>
            {
                // One 64 KiB buffer; each receive copies its Count bytes out, so the buffer can be
                // reused.
                var buffer = new byte[65536];
                // The loop ends at a Close frame.
                for (WebSocketReceiveResult r; (r = await _ws.ReceiveAsync(buffer, default)).MessageType != WebSocketMessageType.Close;)
                    _raw.Enqueue(buffer.Take(r.Count).ToArray());
            });
        }

        /// <summary>
        /// Only GetTotalByteSize bytes of the serialized buffer go out, as one binary frame marked
        /// end of message.
        /// </summary>
        public void Send(DataMessage message) =>
            _ws.SendAsync(new ArraySegment<byte>(message.Serialize(), 0, message.GetTotalByteSize()), WebSocketMessageType.Binary, true, default).Wait();

        public IEnumerable<T> All<T>() where T : DataMessage
        {
            // Only frames whose first byte is ClientPack or above are unpacked into messages; the
            // others are dequeued and not kept.
            while (_raw.TryDequeue(out var data))
                if (data[0] >= (byte)MessageType.ClientPack)
                    _received.AddRange(MessagePool.Get<ClientPackMessage>(data).messages);
            // Returns every kept message of the type, including ones a previous call already
            // returned.
            return _received.OfType<T>();
        }

        /// <summary>
        /// A null match accepts any message of the type.
        /// </summary>
        public bool Has<T>(Func<T, bool> match = null) where T : DataMessage => All<T>().Any(m => match == null || match(m));

        public void Dispose() => _ws.Dispose();
    }
}
