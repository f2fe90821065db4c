// The scenes and prefabs that the Unity project held, composed in code (no game logic here).
// Values are the components' own defaults unless set below.
using System;
using System.Linq;
using Client;
using Client.Menu;
using Common;
using Server;
using Server.AI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Each Build method runs only when SceneManager loads its scene by name. obstaclePositions
    /// feeds both builds, so the server's obstacle colliders and the client's obstacle sprites
    /// stand at the same places.
    /// </summary>
    public static class Scenes
    {
        /// <summary>The obstacles, at the same places on the server and the client.</summary>
        public static readonly Vector2[] obstaclePositions = { new Vector2(15f, 0f), new Vector2(-25f, 10f), new Vector2(5f, -35f) };

        /// <summary>The server scene; ServerController takes the port from the command line when it ends with one.</summary>
        public static void LoadServer(int port = 8080)
        {
            // The build is registered as a lambda, so it runs only when the scene loads and still
            // sees the port given here. Program calls this with no argument, so 8080 is the value
            // passed on as _socketPort.
            SceneManager.RegisterScene("Server", () => BuildServer(port));
            SceneManager.LoadSceneAsync("Server", LoadSceneMode.Additive);
        }

        public static void LoadClient()
        {
            // Both scenes are registered, but only Menu is loaded now. BuildClient runs later,
            // when "Client" is loaded by that exact name.
            SceneManager.RegisterScene("Menu", BuildMenu);
            SceneManager.RegisterScene("Client", BuildClient);
            SceneManager.LoadSceneAsync("Menu", LoadSceneMode.Additive);
        }

        #region Server

        /// <summary>
        /// Every server player prefab gets the same five components in this order, with the given
        /// controller types after them. The "Players" layer set here is the one AIManager's default
        /// playersLayer mask looks for.
        /// </summary>
        private static GameObject ServerPlayer(string name, params Type[] controllers)
        {
            var go = Kit.Prefab(name, new[] { typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D),
                typeof(ServerPlayerSyncComponent), typeof(PlayerComponent) }.Concat(controllers).ToArray());
            go.tag = "Player";
            go.layer = LayerMask.NameToLayer("Players");
            return go;
        }

        private static PointSetup[] PointPrefabs(params Type[] components)
        {
            // Builds one prefab per PointType, in the order Enum.GetValues returns them, which is
            // ascending by underlying value. BuildClient relies on that order when it takes
            // points[0] and points[1].
            return ((PointType[])Enum.GetValues(typeof(PointType))).Select(type =>
            {
                GameObject prefab;
                // Basic points get PointBase. Every other type gets DeathPoint with its _pointType
                // set to that type, and is named after the type with "Point" appended.
                if (type == PointType.Basic)
                    prefab = Kit.Prefab("BasicPoint", new[] { typeof(PointBase), typeof(CircleCollider2D) }.Concat(components).ToArray());
                else
                {
                    prefab = Kit.Prefab(type + "Point", new[] { typeof(DeathPoint), typeof(CircleCollider2D) }.Concat(components).ToArray());
                    prefab.GetComponent<DeathPoint>().Set("_pointType", type);
                }
                return new PointSetup { pointType = type, prefab = prefab };
            }).ToArray();
        }

        private static void BuildServer(int port)
        {
            // The three player prefabs differ only in their controller: connected players, random
            // bots and AI bots.
            var player = ServerPlayer("ServerPlayer", typeof(ServerPlayerController));
            var bot = ServerPlayer("RandomBot", typeof(BotPlayerController));
            var aiBot = ServerPlayer("AIBot", typeof(AIPlayerController));
            // Only the AI bot prefab gets the Apex runner, so each bot AIManager clones from it
            // carries the scanner and decision AIs.
            BotAI.AddTo(aiBot);
            var points = PointPrefabs();
            var power = Kit.Prefab("Power", typeof(ServerPowerComponent), typeof(CircleCollider2D));

            Kit.Make("ServerController", null, go => go.GetComponent<ServerController>().Set("_playerPrefab", player).Set("_socketPort", port), typeof(ServerController));
            Kit.Make("StartPositionHelper", null, null, typeof(StartPositionHelper));
            Kit.Make("ScoreboardManager", null, null, typeof(ScoreboardManager));
            Kit.Make("MinimapManager", null, null, typeof(MinimapManager));
            // AIManager hands this prefab to its PlayerPool in Start, so every pooled AI bot is a
            // copy of aiBot.
            Kit.Make("AIManager", null, go => go.GetComponent<AIManager>().Set("_prefab", aiBot), typeof(AIManager));
            Kit.Make("ServerPointManager", null, go => go.GetComponent<ServerPointManager>().Set("_pointSetup", points), typeof(ServerPointManager));
            Kit.Make("ServerPowerManager", null, go => go.GetComponent<ServerPowerManager>().Set("_prefab", power), typeof(ServerPowerManager));
            Kit.Make("BotPlayerManager", null, go => go.GetComponent<BotPlayerManager>().Set("_prefab", bot), typeof(BotPlayerManager));
            Kit.Make("ServerRestarter", null, null, typeof(ServerRestarter));
            // The Obstacle component is added only on the server; AIManager.Start collects these
            // objects with FindObjectsOfType<Obstacle>.
            Obstacles(typeof(Obstacle));
        }

        private static void Obstacles(params Type[] components)
        {
            // Makes one object per entry, on the "Obstacles" layer that AIManager's default
            // obstaclesLayer mask uses, scaled 3 by 3 in the plane. The Vector2 position widens to
            // z = 0.
            foreach (var position in obstaclePositions)
            {
                Kit.Make("Obstacle", null, go =>
                {
                    go.layer = LayerMask.NameToLayer("Obstacles");
                    go.transform.position = position;
                    go.transform.localScale = new Vector3(3f, 3f, 1f);
                }, new[] { typeof(CircleCollider2D), typeof(ObstacleMover) }.Concat(components).ToArray());
            }
        }

        #endregion

        #region Client

        private static GameObject ClientPlayer(string name, params Type[] extra)
        {
            // Client players are built in a different order from server ones: a Trail child with a
            // particle system, then the sync, player and controller components, then any extra
            // types, and PlayerAnimator last. No layer is set here.
            var go = Kit.Prefab(name, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D));
            go.Child("Trail").AddComponent<ParticleSystem>();
            foreach (var type in new[] { typeof(ClientPlayerSyncComponent), typeof(PlayerComponent), typeof(ClientPlayerController) }.Concat(extra))
                go.AddComponent(type);
            go.AddComponent<PlayerAnimator>();
            go.tag = "Player";
            return go;
        }

        private static void BuildClient()
        {
            // Only the local player prefab gets LocalPlayerController and InputComponent; the
            // remote prefab gets no extra types.
            var local = ClientPlayer("LocalPlayer", typeof(LocalPlayerController), typeof(InputComponent));
            var remote = ClientPlayer("RemotePlayer");
            // The camera sits at z = -10, in front of the z = 0 plane where players and obstacles
            // stand. The MainCamera tag makes it what Camera.main returns.
            var camera = Kit.Prefab("PlayerCamera", typeof(Camera), typeof(CameraHelper));
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            // These are the same per-type point prefabs the server builds, with rendering
            // components added.
            var points = PointPrefabs(typeof(SpriteRenderer), typeof(PointRenderer));
            // points[0] and points[1] are the two lowest PointType values. Any further point types
            // are reached only through _pointSetup.
            var prefabs = new[]
            {
                new PrefabSetup { type = PrefabType.LocalPlayer, prefab = local },
                new PrefabSetup { type = PrefabType.RemotePlayer, prefab = remote },
                new PrefabSetup { type = PrefabType.BasicPoint, prefab = points[0].prefab },
                new PrefabSetup { type = PrefabType.DeathPoint, prefab = points[1].prefab },
                new PrefabSetup { type = PrefabType.PlayerCamera, prefab = camera },
            };
            var power = Kit.Prefab("Power", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(ClientPowerComponent), typeof(PowerRenderer));
            var nameField = Kit.Prefab("NameTextField", typeof(TextMeshPro), typeof(NameTextField));
            // Makes one particle prefab per ParticleSystemType, named after the type's value.
            var particles = ((ParticleSystemType[])Enum.GetValues(typeof(ParticleSystemType))).Select(type => new ParticlePoolSetup
            {
                type = type,
                prefab = Kit.Prefab(type.ToString(), typeof(ParticleSystem), typeof(ParticleSystemComponent))
            }).ToArray();

            // ClientController gets only the remote prefab; the local prefab appears only in
            // PrefabManager's list.
            Kit.Make("ClientController", null, go => go.GetComponent<ClientController>().Set("_playerPrefab", remote), typeof(ClientController));
            Kit.Make("PrefabManager", null, go => go.GetComponent<PrefabManager>().Set("_prefabs", prefabs).Set("_pointSetup", points), typeof(PrefabManager));
            Kit.Make("LocalPointManager", null, null, typeof(LocalPointManager));
            Kit.Make("ClientPowerManager", null, go => go.GetComponent<ClientPowerManager>().Set("_prefab", power), typeof(ClientPowerManager));
            // poolSetup is a public field, so it is assigned directly instead of through Set.
            Kit.Make("ParticleManager", null, go => go.GetComponent<ParticleManager>().poolSetup = particles, typeof(ParticleManager));
            Kit.Make("RendererManager", null, null, typeof(RendererManager));
            Kit.Make("NameTextFieldManager", null, go => go.GetComponent<NameTextFieldManager>().Set("_prefab", nameField), typeof(NameTextFieldManager));
            // The client's obstacles carry a SpriteRenderer in place of the server's Obstacle
            // component.
            Obstacles(typeof(SpriteRenderer));
            BuildGameUI();
        }

        private static void BuildGameUI()
        {
            // Every UI element is made as a child of GameUI, which carries UIMaster.
            Kit.Make("GameUI", null, ui =>
            {
                Kit.Make("Scoreboard", ui.transform, null, typeof(ScoreboardUIController));
                Kit.Make("Minimap", ui.transform, null, typeof(MinimapUIController));
                Kit.Make("Powers", ui.transform, go =>
                {
                    var powers = go.GetComponent<PowersUIController>();
                    // Array.Resize leaves _uiSetup with exactly one entry per PowerType. It keeps
                    // existing entries, drops extras, and creates a new array if the field was
                    // null. The resized array is written back before SceneFill.Fill runs.
                    var displays = powers.Get<PowerDisplaySetup[]>("_uiSetup"); // a display for each power type
                    Array.Resize(ref displays, PowerManager.powerTypes.Length);
                    powers.Set("_uiSetup", displays);
                    SceneFill.Fill(powers);
                    // _setup gets one entry per PowerType in powerTypes order, each with a new
                    // empty Sprite.
                    powers.Set("_setup", PowerManager.powerTypes.Select(type => new PowerUISetup { type = type, sprite = new Sprite() }).ToArray());
                }, typeof(PowersUIController));
                Kit.Make("XPBar", ui.transform, null, typeof(XPBarUI));
                Kit.Make("Stats", ui.transform, null, typeof(StatsTextUIController));
                Kit.Make("Feedback", ui.transform, go =>
                {
                    var feedback = go.GetComponent<GameFeedbackUI>();
                    // Each pair names a text field of GameFeedbackUI and the string that field
                    // shows.
                    foreach (var (field, text) in new[] { ("_levelUpText", "Level up!"), ("_levelDownText", "Level down"), ("_scoreboardChangeLabel", "Scoreboard place"),
                        ("_highestScorerText", "You are the highest scorer!"), ("_powerEatenLabel", "Power"), ("_killText", "Kill!"), ("_dashInstructionText", "Hold the dash button to dash") })
                        feedback.Get<TextMeshProUGUI>(field).text = text;
                }, typeof(GameFeedbackUI));
                // No component type is passed here, so EndGameUIController is added inside the
                // callback. Its text fields and button are then moved under the Panel child, and
                // its social buttons under SocialMedia.
                Kit.Make("EndGame", ui.transform, go =>
                {
                    var panel = go.Child("Panel").transform;
                    var endGame = go.AddComponent<EndGameUIController>();
                    foreach (var field in new[] { "_pointsText", "_timeText", "_eatenCauseText", "_killCount", "_button" })
                        endGame.Get<Component>(field).Under(panel);
                    endGame.Get<Button>("_button").onClick.AddListener(endGame.OnMenuButton);
                    var social = go.Child("SocialMedia");
                    endGame.Set("_socialMediaParent", social);
                    foreach (var field in new[] { "_facebookButton", "_twitterButton", "_googleButton", "_vkButton" })
                        endGame.Get<Component>(field).Under(social.transform);
                });
                Kit.Make("ServerShutdown", ui.transform, go =>
                {
                    // The message lives on a child object, which ServerShutdownUI receives as
                    // _uiGameObject.
                    var notice = go.Child("ShutdownNotice");
                    notice.AddComponent<TextMeshProUGUI>().text = "The server has shut down";
                    go.GetComponent<ServerShutdownUI>().Set("_uiGameObject", notice);
                }, typeof(ServerShutdownUI));
                Kit.Make("ConnectMessage", ui.transform, null, typeof(TextMeshProUGUI), typeof(ConnectMessageHandler));
                Kit.Make("HUD", ui.transform, hud => Kit.Make("DashButton", hud.transform, null, typeof(Image), typeof(MobileHUD)));
            }, typeof(UIMaster));
        }

        private static void BuildMenu()
        {
            // The menu's widgets come from _mobileReferences and are only reparented here. Both
            // panels go under the parent panel, the main buttons under the menu panel, and the
            // option controls under the options panel.
            Kit.Make("Menu", null, go =>
            {
                var refs = go.GetComponent<MenuController>().Get<MobileReferences>("_mobileReferences");
                refs.menuPanel.Under(refs.parentPanel);
                refs.optionsPanel.Under(refs.parentPanel);
                foreach (var c in new Component[] { refs.nameField, refs.playButton, refs.skinButton, refs.optionsButton })
                    c.Under(refs.menuPanel);
                foreach (var c in new Component[] { refs.playerNames, refs.graphicsQuality, refs.showSpeedTrails, refs.springDashMode, refs.mobileInputToggle, refs.optionsBackButton })
                    c.Under(refs.optionsPanel);
            }, typeof(MenuController));
            Kit.Make("SkinSelection", null, go =>
            {
                // The skin buttons and label are moved under the component's own _skinPanel.
                var skins = go.GetComponent<SkinSelectionHandler>();
                var panel = skins.Get<RectTransform>("_skinPanel");
                foreach (var field in new[] { "_skinBackButton", "_skinNextButton", "_skinPrevButton", "_skinTypeText" })
                    skins.Get<Component>(field).Under(panel);
            }, typeof(SkinSelectionHandler));
            Kit.Make("MobileLifeCycle", null, null, typeof(MobileLifeCycle));
            Kit.Make("MenuPaceman", null, null, typeof(SpriteRenderer), typeof(MenuPacemanAnimator));
        }

        #endregion
    }
}
