// The server's operations in the scenes (management web API, announcements, ping, keep-alive).
// Graphite is left out: its Awake sends to a fixed address.
using Assets.Scripts.Announcement;
using Assets.Scripts.Developer;
using Assets.Scripts.Developer.RequestProcessors;
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.SceneElements.LevelSize;
using Assets.Scripts.Utilities;
using Assets.Scripts.Vallelio;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.Networking;

namespace Example
{
    public static class Operations
    {
        /// <summary>The management web API listens on 127.0.0.1, on the game port plus this.</summary>
        public const int ManagementPortDelta = 10;

        public static void Server(Settings settings, HotNetworkManager manager)
        {
            Networked();
            var management = new GameObject("ManagementServer").AddComponent<ManagementServer>();
            Engine.Set(management, "gamePortDelta", ManagementPortDelta);
            Engine.Set(management, "timeBetweenAttempts", 5f);
            var processors = new GameObject("RequestProcessors");
            processors.transform.SetParent(management.transform, false);
            processors.AddComponent<PlayerCountProcessor>();
            processors.AddComponent<MaxPlayerCountProcessor>();
            processors.AddComponent<WallSizeProcessor>();
            processors.AddComponent<AnnouncementProcessor>();
            Engine.Set(processors.AddComponent<ShutdownProcessor>(), "announcementInterval", 10f);
            var status = processors.AddComponent<StatusProcessor>();
            Engine.Set(status, "ticksSamples", 60);
            Engine.Set(status, "errorsSamples", 60);
            Engine.Set(status, "rttSamples", 20);
            new GameObject("KickAfkConnections").AddComponent<KickAfkConnections>();
        }

        /// <summary>The player prefab's part: its ping.</summary>
        public static void Player(Prefabs assets, GameObject player)
        {
            var pinger = player.AddComponent<Pinger>();
            Engine.Set(pinger, "interval", 1f);
            Engine.Set(pinger, "averageSamples", 5);
            Engine.Set(pinger, "startAverage", 0.1f);
            Engine.Set(pinger, "pingTimeout", 2f);
            Engine.Set(pinger, "analyticsInterval", 60f);
        }

        /// <summary>In the client's online scene: the networked objects, the announcement and ping displays.</summary>
        public static void ClientGame(Settings settings, Transform hud)
        {
            var keepAlive = Networked();
            Engine.Set(keepAlive, "menu", Engine.Get(Object.FindObjectOfType<ServerJoiner>(), "startMenu"));
            var respawnMenu = (GameObject)Engine.Get(Object.FindObjectOfType<PlayerDeath>(), "subMenu");
            Engine.Set(keepAlive, "respawnMenu", respawnMenu.GetComponent<CanvasGroup>());

            var canvas = new GameObject("OperationsCanvas", typeof(RectTransform), typeof(Canvas)).transform;
            Engine.Set(Ui.Add<AnnouncementDisplay>(canvas, "AnnouncementDisplay"), "display", Ui.Label(canvas, "Announcement", ""));
            var ping = Ui.Add<PingDisplay>(canvas, "PingDisplay");
            Engine.Set(ping, "pingDisplay", Ui.Label(canvas, "Ping", ""));
            Engine.Set(ping, "playerDisplay", Ui.Label(canvas, "Players", ""));
        }

        /// <summary>
        /// The networked scene objects of both sides (matched by their path): the arena's size, the frame
        /// rate, the menu's keep-alive. Inactive until spawned, as Unity's build leaves scene objects.
        /// </summary>
        private static MenuKeepAlive Networked()
        {
            var level = new GameObject("LevelSize", typeof(NetworkIdentity));
            Engine.Set(level.AddComponent<LevelSizeManager>(), "walls", GameObject.Find("Walls"));
            var frameRate = new GameObject("FrameRate", typeof(NetworkIdentity));
            frameRate.AddComponent<FrameRateManager>();
            var keepAlive = new GameObject("KeepAlive", typeof(NetworkIdentity));
            foreach (var go in new[] { level, frameRate, keepAlive })
                go.SetActive(false);
            return keepAlive.AddComponent<MenuKeepAlive>();
        }
    }
}
