// The client in play: the host's client scenes in-process, played through device commands against the
// host's server program in a process of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Client;
using Common;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each game test keeps a ServerProcess alive for its whole body and runs the client
    /// in-process. Device sends input commands, Screen reads the UI as text, and frames advance
    /// only through StepUntil and EngineLoop.Step.
    /// </summary>
    public sealed class ClientGameTests : GameTest
    {
        /// <summary>
        /// Null until the server has accepted the join.
        /// </summary>
        static IPlayer Local => ClientController.instance.localPlayer;

        /// <summary>Presses Play and waits for the local player and its first updates from the server.</summary>
        static IPlayer Play()
        {
            Device("click playButton");
            return Joined();
        }

        static IPlayer Joined()
        {
            // A timestamp above zero means at least one server update for the local player has
            // been applied. The wait allows 3000 frames, and on failure the current screen becomes
            // the message.
            Assert.True(StepUntil(() => Local != null && Local.sync.last.timestamp > 0, 3000), Screen());
            WaitFor("pacemen alive");
            return Local;
        }

        static void Touch(Vector2 at)
        {
            // Invariant formatting keeps the decimal separator a dot on any machine culture. The
            // 30 frames let the touch register before the next command.
            Device(FormattableString.Invariant($"touch {at.x} {at.y}"));
            EngineLoop.Step(30);
        }

        /// <summary>A finger down mid-screen (where the camera keeps the player), then moved the way to go.</summary>
        static void Steer(Vector2 direction)
        {
            // Lifting the finger first makes the next touch a fresh press from the middle rather
            // than the tail of an old drag.
            Device("untouch");
            EngineLoop.Step(30);
            // Integer halves of the screen size; a 1080 × 1920 screen gives (540, 960).
            var middle = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
            Touch(middle);
            Touch(middle + direction * 400f);
        }

        /// <summary>Towards the middle of the map, across (horizontal) or up or down, away from the edges.</summary>
        static Vector2 Inward(bool horizontal)
        {
            var p = Local.sync.last.position;
            // The sign is opposite to the current coordinate: x = 20 gives (-1, 0), and x = -5
            // gives (1, 0). Exactly 0 counts as not above 0 and gives +1.
            return horizontal ? new Vector2(p.x > 0f ? -1f : 1f, 0f) : new Vector2(0f, p.y > 0f ? -1f : 1f);
        }

        /// <summary>The server moves the local player that way.</summary>
        static bool Heading(Vector2 direction) => Vector2.Dot(Local.sync.last.velocity.normalized, direction) > 0.9f;

        /// <summary>
        /// Reads the animator's private dash flag, the same state the dash trail follows.
        /// </summary>
        static bool Dashing => Local.gameObject.GetComponent<PlayerAnimator>().Get<bool>("_dashing");

        /// <summary>
        /// A player counts as crowned when its crown renderer's object is active.
        /// </summary>
        static bool Crowned(IPlayer player) => player.gameObject.GetComponent<PlayerAnimator>().Get<SpriteRenderer>("_crownRenderer").gameObject.activeSelf;

        /// <summary>Row and column of the player's cell ('%') on the minimap, as read off the screen.</summary>
        static (int row, int col) MinimapCell(string screen)
        {
            // The minimap's rows are the screen lines after the first one starting with "image".
            // The column is the '%' index less 2, and no '%' gives (-1, -1).
            var rows = screen.Split('\n').SkipWhile(l => !l.StartsWith("image")).Skip(1).ToList();
            int row = rows.FindIndex(l => l.Contains('%'));
            return row < 0 ? (-1, -1) : (row, rows[row].IndexOf('%') - 2);
        }

        /// <summary>
        /// Maps world coordinates to 3-unit cells counted from (-50, 50), with rows growing
        /// downward. (-35, -20) gives row (50 + 20) / 3 = 23 and column 15 / 3 = 5.
        /// </summary>
        static (int row, int col) CellOf(Vector2 p) => ((int)((50f - p.y) / 3f), (int)((p.x + 50f) / 3f));

        /// <summary>Steps until the screen shows the text, reading it every few frames (a read is not cheap).</summary>
        static void WaitFor(string text, int maxFrames = 3000) => WaitUntil(screen => screen.Contains(text), maxFrames);

        static void WaitUntil(Func<string, bool> shows, int maxFrames = 3000)
        {
            int frame = 0;
            bool seen = false;
            // The screen is read only on every tenth frame. The assignment keeps a success in
            // seen, so once the text has appeared no later frame reads the screen again.
            Assert.True(StepUntil(() => seen || (++frame % 10 == 0 && (seen = shows(Screen()))), maxFrames), Screen());
        }

        [Fact]
        public void Steering()
        {
            using (new ServerProcess())
            {
                StartClient();
                Play();
                // Across first, then up or down, each time toward the middle so the turn has room
                // before an edge.
                foreach (var horizontal in new[] { true, false })
                {
                    var direction = Inward(horizontal);
                    Steer(direction);
                    // Heading needs the server's velocity within about 26 degrees of the
                    // direction, since the dot product must exceed 0.9.
                    Assert.True(StepUntil(() => Heading(direction), 2000), "direction pointer: " + direction + " " + Local.sync.last.velocity);
                }
                Device("press DashButton");
                // Pressing starts the dash and releasing stops it, both seen through the
                // animator's flag.
                Assert.True(StepUntil(() => Dashing), "StartDash");
                Device("release DashButton");
                Assert.True(StepUntil(() => !Dashing), "StopDash");

                // the touch model, chosen in the menu: the player heads for the finger
                Device("key Escape");
                // Escape leaves play for the menu, and the options button marks that the menu is
                // back.
                WaitFor("button optionsButton");
                Device("click optionsButton");
                Device("toggle mobileInputToggle off");
                Device("click optionsBackButton");
                WaitFor("button playButton");
                Play();
                // The touch model's run checks vertical movement first, the reverse of the first
                // run.
                foreach (var horizontal in new[] { false, true })
                {
                    var direction = Inward(horizontal);
                    Steer(direction);
                    Assert.True(StepUntil(() => Heading(direction), 2000), "touch: " + direction + " " + Local.sync.last.velocity);
                }
            }
        }

        [Fact]
        public void Hud()
        {
            using (new ServerProcess())
            {
                StartClient();
                // The name typed before Play is what the player's name tag must show later.
                Device("type nameField Bob");
                Device("click playButton");
                // The dash hint appears right after Play, before Joined's checks.
                WaitFor("text dashInstructionText: Hold the dash button to dash", 3000);
                var me = Joined();
                Steer(Inward(true));
                Assert.Contains("text NameTextField(Clone): Bob", Screen());

                // the scoreboard, with the crown on its leader
                var scoreboard = ScoreboardUIController.instance;
                IPlayer leader = null;
                // The leader is read from the scoreboard's private field and polled until it
                // exists and wears the crown. The assignment inside the condition keeps it for the
                // next assertion.
                Assert.True(StepUntil(() => (leader = scoreboard.Get<IPlayer>("_scoreboardLeader")) != null && Crowned(leader), 2000), Screen());
                WaitFor("speedField");
                // At least one player other than the leader must be shown without a crown.
                Assert.Contains(ClientController.instance.players.Values, p => p != leader && !Crowned(p));

                WaitUntil(screen => screen.Contains("Highest Scorer: ") && Regex.IsMatch(screen, "botLeftText: Level: 1\n  [0-9]+ pacemen alive"));
                // 200 is the XP for level 2, as LevelsUpToTheLastAtMaxPoints pins: 199 is level 1
                // and 200 is level 2.
                WaitUntil(screen => screen.Contains("xpText: " + me.points + " xp (200 xp Next Speed)"));
                WaitUntil(screen =>
                {
                    var (row, col) = MinimapCell(screen);
                    var (expectedRow, expectedCol) = CellOf(me.position);
                    return Math.Abs(row - expectedRow) <= 1 && Math.Abs(col - expectedCol) <= 1;
                }, 2000);

                // a level up from the points the server sends
                me.points = 200;
                // Writing the points client-side stands in for a server update, and the HUD must
                // announce the new level.
                WaitFor("levelUpText: Level up!", 3000);
            }
        }

        [Fact]
        public void DeathAndLeaving()
        {
            // Error output is sent to a StringWriter only while waiting for death, so the ad
            // message printed then can be checked. The finally restores it even when the wait
            // fails.
            var log = new StringWriter();
            var error = Console.Error;
            using (new ServerProcess())
            {
                StartClient();
                var me = Play();
                var p = me.sync.last.position;
                // Heads outward along the axis the player is already furthest out on. At (30,
                // -10), |30| > |10| picks the horizontal axis, Inward gives (-1, 0), and the
                // negation gives (1, 0).
                Steer(-Inward(Mathf.Abs(p.x) > Mathf.Abs(p.y)));
                Device("press DashButton");
                Console.SetError(log);
                try
                {
                    // A long allowance, since the death comes from leaving the map or meeting a
                    // hazard on the way.
                    Assert.True(StepUntil(() => me.isDead, 20000), Screen());
                }
                finally
                {
                    Console.SetError(error);
                }
                Assert.Contains("An interstitial ad", log.ToString());
                var screen = Screen();
                Assert.Matches("text pointsText: \\(Lvl [0-9]+\\) [0-9]+\n", screen);
                Assert.Matches("text timeText: [0-9]{2}:[0-9]{2}\n", screen);
                // Any of the three causes passes, since what ends the run is not fixed.
                Assert.Matches("text eatenCauseText: You (left the map|were hit by a roundsaw|were eaten by a Paceman from behind)\\.", screen);
                Assert.Contains("text killCount: 0", screen);

                // The death screen's button returns to the menu, and the cause text must be gone.
                Device("click button");
                WaitFor("button playButton");
                Assert.DoesNotContain("eatenCauseText", Screen());
                // Playing again yields a new local player object.
                Assert.NotSame(me, Play());
                Assert.Contains("button DashButton", Screen());
            }
        }

        [Fact]
        public void ServerShutdown()
        {
            using (var server = new ServerProcess())
            {
                StartClient();
                Play();
                Assert.DoesNotContain("ShutdownNotice", Screen());
                // Quit must succeed while the client is in play, and the client must then show the
                // shutdown notice.
                Assert.True(server.Quit());
                WaitFor("text ShutdownNotice: The server has shut down");
            }
        }

        [Fact]
        public void PauseAndResume()
        {
            using (new ServerProcess())
            {
                StartClient();
                Play();
                // The unfocused limit is cut to half a second. A pause and resume with no time
                // between stays in play, while 600 ms of real sleep crosses the limit and sends
                // the client back to the menu.
                MobileLifeCycle.instance.Set("_maxUnfocusedTime", 0.5f);
                Device("pause");
                Device("resume");
                EngineLoop.Step(10);
                Assert.DoesNotContain("button playButton", Screen());

                Device("pause");
                Thread.Sleep(600);
                Device("resume");
                WaitFor("button playButton");
                Assert.NotNull(Play());
            }
        }

        [Fact]
        public void LevelsUpToTheLastAtMaxPoints()
        {
            // 0 and 199 are level 1 and 200 is level 2. Both 65000 and the ushort maximum land on
            // level 26, the last.
            Assert.Equal(new byte[] { 1, 1, 2, 26, 26 }, new ushort[] { 0, 199, 200, 65000, ushort.MaxValue }.Select(XPUtils.GetLevel));
            // The next XP for the last level stays at the ushort maximum instead of running past
            // it.
            Assert.Equal(ushort.MaxValue, XPUtils.GetNextXP(XPUtils.GetLevel(ushort.MaxValue)));
        }

        [Fact]
        public void FeedbackRules()
        {
            using (new ServerProcess())
            {
                StartClient();
                Device("type nameField Bob");
                var me = Play();
                var client = ClientController.instance;
                var feedback = GameFeedbackUI.instance;
                bool Shows(string field)
                {
                    // Shows reads whether a feedback text is active, then clears all feedback so
                    // each check starts from nothing shown.
                    bool shown = feedback.Get<TMPro.TextMeshProUGUI>(field).gameObject.activeSelf;
                    GameFeedbackUI.Clear();
                    return shown;
                }
                GameFeedbackUI.Clear();

                // highest scorer: only when the local player becomes it
                StatsTextUIController.instance.UpdateHighestScorer("Zed", 900);
                // Zed is not the local player, so becoming highest scorer shows nothing.
                Assert.False(Shows("_highestScorerText"));
                StatsTextUIController.instance.UpdateHighestScorer("Bob", 901);
                Assert.True(Shows("_highestScorerText"));

                // a kill: a player eaten by another next to the local player, the nearest one alive
                var others = client.players.Values.Where(p => !p.isLocal && !p.isDead).Take(2).ToList();
                // The second remote player is made active so it can count as the nearest one
                // alive.
                others[1].active = true;
                // Each eaten message is handled as if it had come from the server.
                void Eaten(IPlayer player, Vector2 at) => Handle(new PlayerEatenMessage { playerId = player.playerId, position = at, eatenType = EatenType.Player });
                // This player is eaten at another remote player's spot rather than beside the
                // local player, and no kill text may appear.
                Eaten(others[0], others[1].position);
                Assert.False(Shows("_killText"));
                // Half a unit from the local player, the eaten player counts as a kill.
                Eaten(others[1], me.position + new Vector2(0.5f, 0f));
                Assert.True(Shows("_killText"));

                // the scoreboard place shows again in a new game, even at the last game's place
                var scoreboard = ScoreboardUIController.instance;
                var update = new ScoreboardUpdateMessage { items = new List<ScoreboardItem> { new ScoreboardItem(me.playerId, 5) } };
                scoreboard.HandleUpdate(update);
                GameFeedbackUI.Clear();
                // Without the reset, the second identical update would be no change. After it, the
                // same place must be announced again.
                scoreboard.ResetScoreboardUI();
                scoreboard.HandleUpdate(update);
                Assert.True(Shows("_scoreboardChangeText"));
            }
        }
    }
}
