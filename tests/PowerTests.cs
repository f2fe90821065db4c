/*
 * Exercises power-ups on a server run in-process and on a client fed hand-made messages.
 * PowerTests first calls Join, which starts the server and stores the peer the later assertions
 * read. Its tests then drop powers under that player with Feed, find them in the player's _powers
 * array with Held, and end them with Expire, stepping the engine loop between checks.
 * ClientPowerTests works inside a ServerProcess scope, clicks play on a client, and uses Eat to
 * replay the PowerUpdate and PowerEaten pair the client gets on a pick-up.
 */
using System.Collections.Generic;
using System.Linq;
using Client;
using Common;
using Host;
using Server;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit makes a new instance per test, so _peer is set by Join in the same test that reads it.
    /// </summary>
    public sealed class PowerTests : GameTest
    {
        /// <summary>
        /// The joined client, kept so a test can look through what the server sent it with All and
        /// Has.
        /// </summary>
        private Peer _peer;

        private IPlayer Join()
        {
            // The server has to be running before the peer can join; the playerId in the join
            // result is the key into the server's players.
            StartServer();
            _peer = new Peer();
            return ServerController.instance.GetPlayer(_peer.Join("P").playerId);
        }

        // A power dropped under the player, its pick-up delay over, and stepped until the player has it.
        private static PowerComponent Feed(IPlayer player, PowerType type, Vector2 offset = default)
        {
            // Nothing here waits for the server, so Join must have run first to create the
            // manager.
            var manager = PowerManager.instance;
            // Zeroing _startTime puts the pick-up delay in the past, so the player can take the
            // power within the next steps; the default offset puts it right on the player.
            var power = manager.Spawn(type, player.position + offset).Set("_startTime", 0f);
            // The position is the key into manager.powers, so it is read before the power leaves
            // that map.
            var position = power.position;
            // A pick-up is detected by the key leaving the map within 30 steps; the returned
            // component still carries its position, which Cycle matches against later messages.
            Assert.True(StepUntil(() => !manager.powers.ContainsKey(position), 30), type + " picked up");
            return power;
        }

        private static IPower Held(IPlayer player, PowerType type)
        {
            // _powers may hold null slots, so those are skipped; the result is the first entry of
            // the type, or null when none is held.
            return player.powers.Get<IPower[]>("_powers").FirstOrDefault(p => p != null && p.type == type);
        }

        private static void Expire(IPlayer player, PowerType type)
        {
            // Moving startTime far into the past runs out the lifetime on the next step, after
            // which the slot has to be empty.
            Held(player, type).startTime = -100f;
            EngineLoop.Step(1);
            Assert.Null(Held(player, type));
        }

        [Fact]
        public void Cycle()
        {
            var player = Join();
            var manager = PowerManager.instance;
            // the minimum is on the map at once, and the joiner was sent every live one
            Assert.True(manager.powers.Count > manager.Get<int>("_minPowers"));
            // Every PowerUpdateMessage's data is flattened so each live power can be matched by
            // type and by a position within 0.1 units.
            var sent = _peer.All<PowerUpdateMessage>().SelectMany(m => m.data).ToList();
            Assert.All(manager.powers.Values, p => Assert.Contains(sent, d => d.type == p.type && (d.position - p.position).magnitude < 0.1f));

            // then one more when its time comes
            manager.Set("_nextSpawn", 0f);
            // The count is read after _nextSpawn is zeroed; two steps later it has to be exactly
            // one higher.
            var count = manager.powers.Count;
            EngineLoop.Step(2);
            Assert.Equal(count + 1, manager.powers.Count);

            // Fed on the player, so it is taken at once; its position is what the update and the
            // eaten message are matched against.
            var fed = Feed(player, PowerType.SpeedUp).position;
            // The client is first told of the power itself, then told that this player ate it at
            // the same place.
            Assert.True(StepUntil(() => _peer.Has<PowerUpdateMessage>(m => m.data.Any(d => d.type == PowerType.SpeedUp && (d.position - fed).magnitude < 0.1f))));
            Assert.True(StepUntil(() => _peer.Has<PowerEatenMessage>(m => m.playerId == player.playerId && (m.position - fed).magnitude < 0.1f)));
            // SpeedUp takes speed from the base of 1 to 1.5; after the expiry below it is back to
            // 1.
            Assert.Equal(1.5f, player.powers.speed);

            Expire(player, PowerType.SpeedUp);
            Assert.Equal(1f, player.powers.speed);

            // a power left on the ground expires
            var ground = manager.powers.Values.First();
            // Zero life left ends a power lying on the ground, and one step removes it from the
            // map with no pick-up.
            ground.SetLifeLeft(0f);
            EngineLoop.Step(1);
            Assert.DoesNotContain(ground, manager.powers.Values);
        }

        [Fact]
        public void SecondOfATypeStacksAndRestartsItsTime()
        {
            var player = Join();
            Feed(player, PowerType.SizeDown);
            var held = Held(player, PowerType.SizeDown);
            // Eight seconds are taken off the first pick-up so that the check below can tell a
            // restarted clock from a kept one.
            held.startTime -= 8f;
            Feed(player, PowerType.SizeDown);
            // The second pick-up joins the instance already held instead of filling another slot.
            Assert.Same(held, Held(player, PowerType.SizeDown));
            Assert.Equal(2, held.stack);
            // lifeLeft above 9 shows the clock was restarted; kept, it would still be short by the
            // eight seconds taken off above.
            Assert.True(held.lifeLeft > 9f);
            // With two stacks size is 0.25; one Expire removes the whole entry, so size returns to
            // 1.
            Assert.Equal(0.25f, player.powers.size);
            Expire(player, PowerType.SizeDown);
            Assert.Equal(1f, player.powers.size);
        }

        private static PowerType RandomEffect(Vector2 position)
        {
            // Makes a throwaway Random power at the position and reads its private _effect; the
            // tests rely on the effect being fixed by the position alone, as a client works it
            // out.
            return Powers.Create(PowerType.Random, position).Get<PowerType>("_effect");
        }

        // A small offset from the player where a Random power takes the given effect.
        private static Vector2 Where(IPlayer player, PowerType effect)
        {
            // Walks the offset along x in steps of 0.01 until a Random at player.position + offset
            // takes the wanted effect.
            var offset = Vector2.zero;
            while (RandomEffect(player.position + offset) != effect) offset.x += 0.01f;
            return offset;
        }

        [Fact]
        public void RandomTakesTheEffectClientsTakeAndAStackRepeatsIt()
        {
            var player = Join();
            // The offset makes this Random take SpeedUp once picked up.
            Feed(player, PowerType.Random, Where(player, PowerType.SpeedUp));
            Assert.True(StepUntil(() => _peer.Has<PowerEatenMessage>(m => m.playerId == player.playerId)));
            // The effect is worked out again from the position in the PowerEaten message, the only
            // data the client has, and has to match the one the server applied.
            Assert.Equal(PowerType.SpeedUp, RandomEffect(_peer.All<PowerEatenMessage>().Single(m => m.playerId == player.playerId).position));
            Assert.Equal(1.5f, player.powers.speed);
            // A second Random stacks on the held one and repeats its SpeedUp even where a fresh
            // one would take SizeUp: speed goes from 1.5 to 2.25 (1.5 × 1.5) and size stays at 1.
            Feed(player, PowerType.Random, Where(player, PowerType.SizeUp));
            Assert.Equal(2.25f, player.powers.speed);
            Assert.Equal(1f, player.powers.size);
            // Expiring the Random entry drops the whole stack, so speed is back to 1.
            Expire(player, PowerType.Random);
            Assert.Equal(1f, player.powers.speed);
        }

        [Fact]
        public void SpinningIgnoresRotationInput()
        {
            var player = Join();
            Feed(player, PowerType.Spinning);
            var last = player.rotation;
            var turns = 0;
            // A turn of 7 is requested; while spinning it must never show in the rotation.
            _peer.Send(new PlayerRotationMessage { rotation = (byte)(last + 7) });
            for (int i = 0; i < 20; i++)
            {
                // Advances one step; the condition is never true, so the step limit ends the call.
                StepUntil(() => false, 1);
                // Rotation is a byte, so the difference is cast back to byte to survive wrapping
                // at 256; for example from 250 to 9 gives 15.
                var turn = (byte)(player.rotation - last);
                // Each step's turn is a multiple of 15, so the requested 7 never shows, and the
                // sum being above zero shows the spin really moved the player.
                Assert.Equal(0, turn % 15);
                turns += turn;
                last = player.rotation;
            }
            Assert.True(turns > 0);
            Expire(player, PowerType.Spinning);
            // Once Spinning has expired, rotation input is followed again.
            _peer.Send(new PlayerRotationMessage { rotation = 100 });
            Assert.True(StepUntil(() => player.rotation == 100));
        }

        [Fact]
        public void TeleportWarpsThePlayer()
        {
            var player = Join();
            var before = player.position;
            Feed(player, PowerType.Teleport);
            // Teleport moves the player more than one unit away yet leaves it within 50 units of
            // the map center.
            Assert.True((before - player.position).magnitude > 1f);
            Assert.True((Constants.mapCenter - player.position).magnitude < 50f);
        }

        [Fact]
        public void InvulnerabilityKeepsAliveUntilItEnds_DeathClearsPowers()
        {
            var player = Join();
            // Zeroing _startInvulnerability removes the join-time protection, so only the power
            // keeps the player alive.
            var controller = player.transform.GetComponent<ServerPlayerController>().Set("_startInvulnerability", 0f);
            Feed(player, PowerType.Invulnerability);
            Feed(player, PowerType.SpeedDown);
            // An obstacle hit while Invulnerability is held leaves the player alive; the same hit
            // after it expires kills.
            controller.OnEaten(player.position, EatenType.Obstacle);
            Assert.False(player.isDead);
            Expire(player, PowerType.Invulnerability);
            controller.OnEaten(player.position, EatenType.Obstacle);
            Assert.True(player.isDead);
            // Death clears the held powers, so the SpeedDown slot is empty and speed is back to 1.
            Assert.Null(Held(player, PowerType.SpeedDown));
            Assert.Equal(1f, player.powers.speed);
        }
    }

    public sealed class ClientPowerTests : GameTest
    {
        // What the server sends when the local player picks up a power: the power where it lies, then PowerEaten.
        private static void Eat(PowerType type)
        {
            // The power is placed at the local player's position with 30 seconds of life, then the
            // eaten message names this player at the same place, the order in which the server
            // sends them.
            var player = ClientController.instance.localPlayer;
            var position = player.position;
            Handle(new PowerUpdateMessage { data = new List<PowerData> { new PowerData { type = type, position = position, lifeLeft = 30f } } });
            Handle(new PowerEatenMessage { playerId = player.playerId, position = position });
        }

        [Fact]
        public void PowersShowOnTheClient()
        {
            using (new ServerProcess())
            {
                // Starts the client and joins by clicking play; the wait below allows 3000 steps
                // and prints the screen on failure.
                StartClient();
                Device("click playButton");
                // the live ones, where they lie, with their sprites
                Assert.True(StepUntil(() => PowerManager.instance.powers.Count > 5, 3000), Screen());
                // Each power's renderer has to use the very sprite the UI controller gives to its
                // type.
                Assert.All(PowerManager.instance.powers, p => Assert.Same(PowersUIController.instance.GetUISetup(p.Value.type).sprite, p.Value.GetComponent<SpriteRenderer>().sprite));
                var player = ClientController.instance.localPlayer;
                var input = player.transform.GetComponent<InputComponent>();
                // The angle for an upward delta is noted before any power, so reversed and
                // restored controls can be compared to it.
                var angle = input.GetAngleFromDelta(new Vector2(0f, 1f));
                var renderer = player.transform.GetComponent<SpriteRenderer>();

                // two displays, as the controller has by default: a third power at once shows on none, and the UI goes on
                var ui = PowersUIController.instance;
                // Only the first two display setups are kept, so the third distinct power finds no
                // display.
                ui.Set("_uiSetup", ui.Get<PowerDisplaySetup[]>("_uiSetup").Take(2).ToArray());
                // Clears earlier feedback so the texts checked below come from these pick-ups.
                GameFeedbackUI.Clear();
                // Three distinct powers, then a second Drunk that stacks onto the first.
                Eat(PowerType.Drunk);
                Eat(PowerType.ReverseControls);
                Eat(PowerType.Invulnerability);
                Eat(PowerType.Drunk);
                EngineLoop.Step(1);
                // The latest pick-up is Drunk again, shown with stack 2 and lifeLeft 10.
                foreach (var text in new[] { "powerEatenText: Drunk", "stack: 2", "lifeLeft: 10" })
                    Assert.Contains(text, Screen());
                // Reversed controls turn the angle half around: an upward input read as 90 now
                // reads 270.
                Assert.Equal((angle + 180f) % 360f, input.GetAngleFromDelta(new Vector2(0f, 1f)));
                var colors = new HashSet<Color>();
                // Colors are gathered without alpha; three distinct ones within 60 steps show the
                // player's color cycling.
                Assert.True(StepUntil(() => { var c = renderer.color; colors.Add(new Color(c.r, c.g, c.b)); return colors.Count > 2; }, 60));
                // While the powers are held the camera is turned away from upright.
                Assert.NotEqual(Quaternion.identity, CameraHelper.instance.transform.rotation);
                // Feedback for the ReverseControls pick-up still reaches the screen, within 300
                // steps.
                Assert.True(StepUntil(() => Screen().Contains("powerEatenText: ReverseControls"), 300), Screen());

                // all end when their time runs out
                foreach (var power in player.powers.Get<IPower[]>("_powers").Where(p => p != null))
                    power.startTime = -100f;
                // Two steps let each expired power end and undo its effect.
                EngineLoop.Step(2);
                // With nothing held there is no lifeLeft text, the camera is upright, controls are
                // normal and the player is not invulnerable.
                Assert.DoesNotContain("lifeLeft", Screen());
                Assert.Equal(Quaternion.identity, CameraHelper.instance.transform.rotation);
                Assert.Equal(angle, input.GetAngleFromDelta(new Vector2(0f, 1f)));
                Assert.False(player.powers.invulnerable);
                // Leaving to the menu empties the client's power map.
                ClientController.instance.LeaveToMenu();
                Assert.Empty(PowerManager.instance.powers);
            }
        }
    }
}
