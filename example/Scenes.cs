// The scenes that Unity would load, built in code: only the objects the jobs need, their
// serialized fields set as the inspector would. The client starts in its menu; when it
// connects, the NetworkManager loads the online scene "Game", which is built here too.
using Assets.Scripts;
using Assets.Scripts.AdRelated;
using Assets.Scripts.Experience;
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.SessionPoints;
using Assets.Scripts.Tutorial;
using Assets.Scripts.UITools;
using Assets.Scripts.Vallelio;
using Assets.Scripts.World;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Host;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Builds each side's scenes in code. Server builds everything at once. Client builds the menu
    /// and then rebuilds pieces from a scene-loading handler as the NetworkManager switches scenes.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// These two names are compared in the Loading handler and also set as the manager's online
        /// and offline scenes, so both sides must agree on them.
        /// </summary>
        public const string Online = "Game";
        public const string Offline = "Menu";
        /// <summary>
        /// This is half the arena's width: the walls sit at plus or minus 60 on each axis, and each
        /// is 120 long and 2 thick.
        /// </summary>
        public const float Arena = 60f;

        /// <summary>The world's assets and prefabs.</summary>
        public static Prefabs Assets { get; private set; }

        /// <summary>
        /// Assets is built first because Manager reads Assets.Player and Assets.Spawnables. Each
        /// call replaces Assets with a new Prefabs.
        /// </summary>
        public static void Server(Settings settings)
        {
            Assets = new Prefabs();
            var manager = Manager(settings);
            var dedicated = new GameObject("DedicatedServer");
            // Server and DedicatedServer are both given the same manager.
            Engine.Set(dedicated.AddComponent<Server>(), "manager", manager);
            Engine.Set(dedicated.AddComponent<DedicatedServer>(), "manager", manager);
            new GameObject("PlayerTags").AddComponent<PlayerTagServer>();
            // Game builds the same GameManager and Walls that the client's online scene builds, so
            // both sides hold matching networked objects.
            Game();
            // Of the feature builders called here, only Operations.Server receives the manager.
            Operations.Server(settings, manager);
            Store.Server(settings);
            Death.Server(settings);
            Experience.Server(settings);
            Ranking.Server(settings);
            Tutorial.Server(settings);
        }

        /// <summary>
        /// Builds the client-wide objects once and then the first menu. The handler below rebuilds
        /// the online scene or the menu whenever the manager loads one of them.
        /// </summary>
        public static void Client(Settings settings)
        {
            Assets = new Prefabs();
            var manager = Manager(settings);
            // With these names set, UNet's NetworkManager switches to Game on connecting and back
            // to Menu on leaving, which triggers the handler below.
            manager.onlineScene = Online;
            manager.offlineScene = Offline;
            // The handler is subscribed once per Client call. A scene with any other name is
            // ignored.
            UnityEngine.Host.Scenes.Loading += (scene, mode) =>
            {
                if (scene.name == Online) Engine.Scene(() => ClientGame(settings));
                // Back to the start scene, offline: what DontDestroyOnLoad keeps stays (the store, the popup), the rest goes and the menu is built anew.
                else if (scene.name == Offline)
                {
                    // The old scene is destroyed before Menu runs, so the rebuilt menu does not
                    // sit beside the previous one.
                    Engine.DestroyScene();
                    Engine.Scene(() => Menu(settings));
                }
            };
            // These are built in Client rather than in Menu, so returning to the offline scene
            // does not build them again.
            var services = new GameObject("Services");
            services.AddComponent<ExperienceDatabase>();
            services.AddComponent<AdManager>();
            services.AddComponent<ClientSessionPointsManager>();
            services.AddComponent<ObvitecPlayServices>();

            // The ConnectionStatus is built before Menu because the ServerJoiner finds it with
            // FindObjectOfType. Its popup starts hidden.
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
            var popup = Ui.Panel(canvas, "Popup", false);
            var status = Ui.Add<ConnectionStatus>(canvas, "ConnectionStatus");
            Engine.Set(status, "popup", popup);
            Engine.Set(status, "display", Ui.Label(popup.transform, "PopupText", ""));
            Engine.Set(Ui.Add<VersionChecker>(canvas, "VersionChecker"), "mobileMessage", "A new version of the game is out: tap here to update");
            // This is the first build of the menu. Later builds come from the Loading handler.
            Menu(settings);

            Store.Client(settings, canvas);
            Ranking.Client(settings);
        }

        /// <summary>The start scene's menu: the start menu, the server joiner, the debug menu.</summary>
        private static void Menu(Settings settings)
        {
            // The CanvasGroup on MenuCanvas is what PlayerStartMenu fades. StartMenu and Tags
            // start hidden and are shown by the join button.
            var menuCanvas = new GameObject("MenuCanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup)).transform;
            var startMenu = Ui.Panel(menuCanvas, "StartMenu", false);
            var nameInput = Ui.Input(startMenu.transform, "Name");
            var tags = Ui.Panel(startMenu.transform, "Tags", false);
            var tagClient = tags.AddComponent<PlayerTagClient>();
            tags.AddComponent<Dropdown>();
            Engine.Set(tagClient, "input", nameInput);
            // Edits reach the tag client only while Tags is active in the hierarchy, so typing
            // before joining does nothing.
            nameInput.onEndEdit.AddListener(text => { if (tags.activeInHierarchy) tagClient.InputChanged(); });

            // The scripts that outlive the menu's fade sit under their own root.
            var menus = new GameObject("Menus").transform;
            // JoinMenu is the one menu panel that starts active.
            var joinMenu = Ui.Panel(menuCanvas, "JoinMenu", true);
            var joiner = Ui.Add<ServerJoiner>(menus, "ServerJoiner");
            Engine.Set(joiner, "startMenu", startMenu);
            Engine.Set(joiner, "address", Ui.Input(joinMenu.transform, "Address"));
            // This finds the ConnectionStatus that Client built before calling Menu.
            Engine.Set(joiner, "status", Object.FindObjectOfType<ConnectionStatus>());
            Engine.Set(joiner, "connectTimeout", 10f);
            // The matchmaker and its server list are the game's web servers: the stand-in in stubs/GameWeb.
            Engine.Set(joiner, "mmServerList", "http://" + settings.Web + "/matchmakers");
            // The host is the part of Web before any colon. For example, "host:8080" gives "host"
            // here and ":8080" for the port below. Without a colon, the port is an empty string.
            Engine.Set(joiner, "amazonServer", settings.Web.Split(':')[0]);
            Engine.Set(joiner, "mmPort", settings.Web.Contains(":") ? ":" + settings.Web.Split(':')[1] : "");
            Engine.Set(joiner, "standardServerPath", "/server");
            // Listeners run in this order: Join first, then StartMenu is shown, then Tags.
            Ui.Button(joinMenu.transform, "JoinButton", joiner.Join, () => startMenu.SetActive(true), () => tags.SetActive(true));

            var menu = Ui.Add<PlayerStartMenu>(menus, "PlayerStartMenu");
            Engine.Set(menu, "menu", startMenu);
            Engine.Set(menu, "group", menuCanvas.GetComponent<CanvasGroup>());
            Engine.Set(menu, "fadeCurve", AnimationCurve.Linear(0f, 1f, 1f, 0f));
            Engine.Set(menu, "fadeSpeed", 4f);
            Engine.Set(menu, "nameInput", nameInput);
            ((UnityEvent)Engine.Get(menu, "onSpawn")).AddListener(menu.Fade);
            var play = Ui.Button(startMenu.transform, "PlayButton");
            var playButton = play.gameObject.AddComponent<PlayButton>();
            Engine.Set(playButton, "text", Ui.Label(play.transform, "PlayText", "Play"));
            Engine.Set(playButton, "playText", "Play");
            Engine.Set(playButton, "loadingText", "Loading...");
            Engine.Set(playButton, "buttonImage", play.gameObject.AddComponent<Image>());
            Engine.Set(playButton, "button", play);
            Engine.Set(menu, "playButton", playButton);
            var tutorialPanel = Ui.Panel(startMenu.transform, "TutorialPanel", true);
            var tutorial = Ui.Button(tutorialPanel.transform, "TutorialButton");
            var tutorialButton = tutorial.gameObject.AddComponent<TutorialButton>();
            Engine.Set(tutorialButton, "text", Ui.Label(tutorial.transform, "TutorialText", "Tutorial"));
            Engine.Set(tutorialButton, "buttonImage", tutorial.gameObject.AddComponent<Image>());
            Engine.Set(tutorialButton, "playButton", playButton);
            Engine.Set(menu, "tutorialButton", tutorialButton);
            // Clicking runs PlayButton.OnClick and then menu.Spawn, in the order they were added.
            play.onClick.AddListener(playButton.OnClick);
            play.onClick.AddListener(menu.Spawn);
            Engine.Set(nameInput.gameObject.AddComponent<InputSubmitHandler>(), "button", play);
            // Registers the play Button under the shared reference named PlayButton.
            Assets.Element(play, "PlayButton");

            // DebugMenu.Client also receives the joiner, and Tutorial.Client receives only the
            // menu canvas.
            DebugMenu.Client(settings, menuCanvas, joiner);
            Tutorial.Client(settings, menuCanvas);
        }

        /// <summary>
        /// Both sides use this method, and it reads Assets, so Assets must be set first. With
        /// autoCreatePlayer off, UNet adds no player on connection by itself. The spawnable prefabs
        /// are registered from Assets.Spawnables.
        /// </summary>
        private static HotNetworkManager Manager(Settings settings)
        {
            var manager = new GameObject("NetworkManager").AddComponent<HotNetworkManager>();
            manager.networkPort = settings.Port;
            manager.maxConnections = 100;
            manager.autoCreatePlayer = false;
            manager.playerPrefab = Assets.Player;
            manager.spawnPrefabs.AddRange(Assets.Spawnables);
            Engine.Set(manager, "maxNameLength", 20);
            // This is the same reference that Game registers the WallBoundaries under, so the
            // manager reaches the walls through it.
            Engine.Set(manager, "walls", Assets.Reference("Walls"));
            Engine.Set(manager, "adjectives", new[] { "Angry", "Brave", "Eager", "Quick" });
            Engine.Set(manager, "nouns", new[] { "Otter", "Falcon", "Badger", "Lynx" });
            return manager;
        }

        /// <summary>The networked scene objects, the same on the server and in the client's online scene.</summary>
        private static void Game()
        {
            // The GameManager carries a NetworkIdentity, since it is one of the networked objects
            // both sides build.
            var game = new GameObject("GameManager", typeof(NetworkIdentity)).AddComponent<GameManager>();
            Engine.Set(game, "statList", Assets.StatList);
            Engine.Set(game, "xpRestoreOnRespawn", 0.5f);
            Engine.Set(game, "xpRewardAdMultiplier", 0.8f);

            var walls = new GameObject("Walls").AddComponent<WallBoundaries>();
            // For example, top goes to y = +60 with size 120 by 2, and left goes to x = -60 with
            // size 2 by 120. Each side's name also names the WallBoundaries field it fills.
            foreach (var side in new[] { "top", "right", "left", "bottom" })
            {
                var wall = new GameObject(side);
                wall.tag = "Wall";
                wall.transform.SetParent(walls.transform, false);
                var vertical = side == "top" || side == "bottom";
                var sign = side == "top" || side == "right" ? 1f : -1f;
                wall.transform.localPosition = vertical ? new Vector3(0f, sign * Arena, 0f) : new Vector3(sign * Arena, 0f, 0f);
                wall.AddComponent<BoxCollider2D>().size = vertical ? new Vector2(2f * Arena, 2f) : new Vector2(2f, 2f * Arena);
                Engine.Set(walls, side, wall.transform);
            }
            Assets.Element(walls, "Walls");
        }

        /// <summary>The client's online scene: the camera and the HUD the player's scripts find through SceneElements.</summary>
        private static void ClientGame(Settings settings)
        {
            // Makes Game the active scene before anything below is created.
            UnityEngine.Host.Scenes.SetActive(Online);
            Game();
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            camera.gameObject.AddComponent<CameraZoomManager>();
            Assets.Element(camera, "Camera");

            var canvas = new GameObject("HudCanvas", typeof(RectTransform), typeof(Canvas)).transform;
            var hud = Ui.Panel(canvas, "Hud", true);
            // The HUD is drawn at double scale. RedFlash and DeathMenu sit directly on the canvas,
            // outside this scale.
            hud.transform.localScale = new Vector3(2f, 2f, 1f);
            // The names match the references the player prefab holds in BuildPlayer, which is how
            // a spawned player's scripts find these HUD parts.
            Assets.Element(Ui.Add<Image>(hud.transform, "ExperienceBar"), "ExperienceBar");
            Assets.Element(Ui.Label(hud.transform, "GunRank", ""), "GunRank");
            Assets.Element(Ui.Add<Image>(hud.transform, "ReloadBar"), "ReloadBar");
            Assets.Element(Ui.Add<ButtonHoldHandler>(hud.transform, "FireButton"), "FireButton");
            var single = Ui.Panel(hud.transform, "SingleGunName", true);
            Ui.Label(single.transform, "GunName", "");
            Assets.Element(single.transform, "SingleGunName");
            var twoLines = Ui.Panel(hud.transform, "DoubleGunName", true);
            Ui.Label(twoLines.transform, "GunNameTop", "");
            Ui.Label(twoLines.transform, "GunNameBottom", "");
            Assets.Element(twoLines.transform, "DoubleGunName");
            Assets.Element(Ui.Add<Image>(hud.transform, "ChatButtonBorder"), "ChatButtonBorder");
            // Under its own panel: on mobile, PlayerColours hides the border's parent (the expanded chat).
            Assets.Element(Ui.Add<Image>(Ui.Panel(hud.transform, "ExpandedChat", true).transform, "ExpandedChatButtonBorder"), "ExpandedChatButtonBorder");
            Assets.Element(Ui.Add<Image>(canvas, "RedFlash"), "RedFlash");

            // Five rank rows plus one row: the loop names index 5 SelfRank and the rest Rank1 to
            // Rank5. Ranking.ClientGame later adds a highlight to each row through its Fitter.
            var leaderboard = Ui.Add<LeaderboardDisplay>(hud.transform, "Leaderboard");
            Engine.Set(leaderboard, "maxDisplayed", 5);
            for (var i = 0; i < 6; i++)
            {
                var status = Ui.Add<PlayerStatus>(leaderboard.transform, i < 5 ? "Rank" + (i + 1) : "SelfRank");
                var fitter = Ui.Panel(status.transform, "Fitter", true);
                status.PlayerName = Ui.Label(fitter.transform, status.name + "Name", "");
                status.WeaponName = Ui.Label(fitter.transform, status.name + "Weapon", "");
                status.NumKills = Ui.Label(fitter.transform, status.name + "Kills", "");
                status.weaponFillImg = Ui.Add<Image>(fitter.transform, status.name + "Fill");
                status.Arrow = Ui.Add<Image>(fitter.transform, status.name + "Arrow");
                status.Fitter = fitter;
            }
            Assets.Element(leaderboard, "Leaderboard");

            var deathMenu = Ui.Panel(canvas, "DeathMenu", true);
            // PlayerDeath must exist before Operations.ClientGame runs, because that method reads
            // its subMenu field with FindObjectOfType.
            var death = deathMenu.AddComponent<PlayerDeath>();
            Engine.Set(death, "chart", Assets.Chart);
            // This GunManager is the one on the prefab asset, not on a spawned player.
            Engine.Set(death, "gunManager", Assets.Player.GetComponent<Assets.Scripts.Weapons.GunManager>());
            // This finds the PlayerStartMenu built in Menu. Its fade group is reused as menuGroup
            // below.
            Engine.Set(death, "startMenu", Object.FindObjectOfType<PlayerStartMenu>());
            Engine.Set(death, "hud", hud);
            Engine.Set(death, "hudLerpSpeed", 8f);
            Engine.Set(death, "hudLerpAwaySpeed", 8f);
            Engine.Set(death, "slideTime", 8f);
            Engine.Set(death, "fadeTime", 8f);
            var notification = Ui.Add<CanvasGroup>(deathMenu.transform, "Notification");
            Engine.Set(death, "notificationField", Ui.Label(notification.transform, "NotificationText", ""));
            Engine.Set(death, "deathMessageField", Ui.Label(notification.transform, "DeathMessage", ""));
            Engine.Set(death, "menuGroup", Engine.Get(Object.FindObjectOfType<PlayerStartMenu>(), "group"));
            Engine.Set(death, "subMenu", Ui.Add<CanvasGroup>(deathMenu.transform, "SubMenu").gameObject);
            Engine.Set(death, "background", Ui.Add<Image>(deathMenu.transform, "Background").gameObject);
            // Each panel fills the PlayerDeath field of the same name. The two texts below are
            // parented by reading oldRespawn and oldReward back.
            foreach (var slide in new[] { "oldRespawn", "oldReward", "oldMenuButton", "statsSection", "purchaseSection" })
                Engine.Set(death, slide, (RectTransform)Ui.Panel(deathMenu.transform, slide, true).transform);
            Engine.Set(death, "oldRespawnText", Ui.Label(((RectTransform)Engine.Get(death, "oldRespawn")), "RespawnText", ""));
            Engine.Set(death, "oldRewardText", Ui.Label(((RectTransform)Engine.Get(death, "oldReward")), "RewardText", ""));
            // Both fade-ins rise from 0 to 1 over 0.5, and the fade-out falls from 1 to 0 over
            // 0.5.
            foreach (var curve in new[] { "menuFadeInCurve", "notificationTextFadeInCurve" })
                Engine.Set(death, curve, AnimationCurve.Linear(0f, 0f, 0.5f, 1f));
            Engine.Set(death, "notificationTextFadeOutCurve", AnimationCurve.Linear(0f, 1f, 0.5f, 0f));
            // These run after the HUD and the death menu are complete, because they look those
            // objects up. Operations.ClientGame, for example, reads PlayerDeath and ServerJoiner.
            Operations.ClientGame(settings, hud.transform);
            Movement.ClientGame(settings, hud.transform);
            Firing.ClientGame(settings, hud.transform);
            Death.ClientGame(settings, hud.transform);
            Experience.ClientGame(settings, hud.transform);
            Ranking.ClientGame(settings, hud.transform);
            WeaponTypes.ClientGame(settings, hud.transform);
            Tutorial.ClientGame(settings, hud.transform);
            Store.ClientGame(settings, hud.transform);
        }
    }

    /// <summary>Builds UI objects.</summary>
    public static class Ui
    {
        /// <summary>
        /// Parents with worldPositionStays false, so the local transform is kept. The active flag
        /// is applied after parenting.
        /// </summary>
        public static GameObject Panel(Transform parent, string name, bool active)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// Always creates a new active child, even if a child of that name already exists.
        /// </summary>
        public static T Add<T>(Transform parent, string name) where T : Component
        {
            return Panel(parent, name, true).AddComponent<T>();
        }

        public static Text Label(Transform parent, string name, string text)
        {
            var label = Add<Text>(parent, name);
            label.text = text;
            return label;
        }

        public static InputField Input(Transform parent, string name)
        {
            return Add<InputField>(parent, name);
        }

        /// <summary>
        /// Listeners are added in the order given. With no actions, the result is a plain button.
        /// </summary>
        public static Button Button(Transform parent, string name, params UnityAction[] onClick)
        {
            var button = Add<Button>(parent, name);
            foreach (var action in onClick) button.onClick.AddListener(action);
            return button;
        }
    }
}
