/*
 * Drives the server in-process to check the bot AI. A bot must join, walk to a point spawned
 * beside it and eat it. The AI manager must score grid positions by what their regions hold, with
 * an obstacle-covered spot below a free one. The chase decision must fire only for an offensive
 * bot with a living nearest player. Helpers reach private state by name. Rescore forces a fresh
 * scoring pass, so it must follow any change to the world before a score is read.
 */
using System;
using System.Linq;
using Apex.AI.Components;
using Common;
using Host;
using Server;
using Server.AI;
using UnityEngine;
using Xunit;

namespace Tests
{
    public sealed class AITests : GameTest
    {
        /// <summary>
        /// Bots are told apart by carrying an AIPlayerController. The array is rebuilt on each
        /// call, so an index means a place in the players dictionary at that moment.
        /// </summary>
        static IPlayer[] AIBots() => ServerController.instance.players.Values.Where(p => p.gameObject.GetComponent<AIPlayerController>() != null).ToArray();

        static AIContext Context(IPlayer bot, AIPersonalityType personality)
        {
            // The context is asked for with an empty Guid, and the tests use whatever context the
            // controller hands back.
            var ctx = (AIContext)bot.gameObject.GetComponent<AIPlayerController>().GetContext(Guid.Empty);
            // The personality is written into the context's private field by name, fixing it for
            // the test whatever the bot had. The context that Set returns is what callers use.
            return ctx.Set("<aiPersonalityType>k__BackingField", personality);
        }

        /// <summary>
        /// First throws unless the position is exactly one of the region's grid positions, so
        /// callers pass positions taken from the grid itself.
        /// </summary>
        static int Score(Vector2 position) => AIManager.instance.GetRegion(position).positions.First(p => p.position == position).score;

        static void Rescore()
        {
            // Zeroing _nextScore makes scoring due at once, so a single frame is enough for scores
            // to reflect spawns or returns made just before.
            AIManager.instance.Set("_nextScore", 0f);
            EngineLoop.Step(1);
        }

        [Fact]
        public void AIBotJoinsMovesToPointsAndGainsPoints()
        {
            StartServer();
            Assert.True(StepUntil(() => AIBots().Length > 0, 60));
            var bot = AIBots()[0];
            Assert.True(bot.isBot); // PlayerNames gives it a name or, at times, none
            Context(bot, AIPersonalityType.Defensive); // it does not chase players
            // A fixed spot, so the point spawned next lands at a known place relative to the bot.
            bot.position = new Vector2(-30f, -20f);
            var up = (Vector2)bot.transform.up;
            // (up.y, -up.x) is the facing turned a quarter to the right. Facing (0, 1) gives (1,
            // 0), so the point lies 4 units beside the bot rather than ahead.
            var rich = ServerPointManager.instance.Spawn(PointType.Basic, bot.position + new Vector2(up.y, -up.x) * 4f, 3000); // to its side
            Rescore();
            // Passing 3000 points is only possible after eating the 3000-point spawn, and the
            // eaten point goes inactive.
            Assert.True(StepUntil(() => bot.points > 3000, 300), "points " + bot.points);
            Assert.False(rich.active);
        }

        [Fact]
        public void ManagerScoresObstacleBlockedBelowPointRich()
        {
            StartServer();
            var manager = AIManager.instance;
            // With no powers spawning on their own, the speed-up placed below is the only power
            // counted.
            ServerPowerManager.instance.Set("_maxConcurrentPowers", 0);
            // Obstacles are held still, so the position nearest the first one stays covered when
            // scoring runs.
            foreach (var obstacle in manager.obstacles) obstacle.GetComponent<ObstacleMover>().enabled = false;
            Vector2 Nearest(Vector2 to) => manager.regions.SelectMany(r => r.positions).OrderBy(p => (p.position - to).sqrMagnitude).First().position;
            var blocked = Nearest(manager.obstacles[0].position);
            var free = Nearest(new Vector2(-35f, -20f));
            // Both regions are emptied and then given the same single 300 point, so their scores
            // differ only by obstacle and power.
            foreach (var position in new[] { blocked, free })
            {
                var region = manager.GetRegion(position);
                ServerPointManager.instance.Spawn(PointType.Basic, position, 1); // to be taken back with the rest
                foreach (var point in region.points.ToArray()) ServerPointManager.instance.Return(point);
                foreach (var power in region.powers.ToArray()) ServerPowerManager.instance.Return(power);
                ServerPointManager.instance.Spawn(PointType.Basic, position, 300);
            }
            var speedUp = ServerPowerManager.instance.Spawn(PowerType.SpeedUp, free);
            Rescore();
            Assert.Equal(300, Score(blocked));
            // Against the blocked spot's 300, the free one scores 1000 + 300, plus another 1000
            // while the speed-up lies there.
            Assert.Equal(1000 + 300 + 1000, Score(free));

            speedUp.power.startTime = -1000f; // it expires on the ground
            // One frame lets the power expire before the forced rescore, taking its 1000 with it.
            EngineLoop.Step(1);
            Rescore();
            Assert.Equal(1000 + 300, Score(free));
        }

        [Fact]
        public void OffensiveBotWithLivingNearestPlayerChases()
        {
            StartServer();
            // Two bots are needed so one can stand as the other's nearest player.
            Assert.True(StepUntil(() => AIBots().Length > 1, 120));
            var bot = AIBots()[0];
            var other = AIBots()[1];
            // ais[1] is the utility AI whose choice is checked against MoveToNearestPlayer.
            var decision = bot.gameObject.GetComponent<UtilityAIComponent>().ais[1];
            bool Chases(AIPersonalityType personality, IPlayer nearest)
            {
                var ctx = Context(bot, personality);
                ctx.nearestPlayer = nearest;
                return decision.Select(ctx) is MoveToNearestPlayer;
            }
            Assert.True(Chases(AIPersonalityType.Offensive, other));
            Assert.False(Chases(AIPersonalityType.Defensive, other));
            Assert.False(Chases(AIPersonalityType.Random, other));
            Assert.False(Chases(AIPersonalityType.Offensive, null));
            // Once the target is dead, even the offensive bot must stop choosing to chase it.
            other.SetIsDead();
            Assert.False(Chases(AIPersonalityType.Offensive, other));
        }
    }
}
