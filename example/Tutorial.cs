// The tutorial in the prefabs and scenes: the tutorial prefab and its scripted sequence.
using Assets.Scripts;
using Assets.Scripts.Experience;
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.PlayerRelated.Control;
using Assets.Scripts.PortalRelated;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Data;
using Assets.Scripts.UITools;
using Assets.Scripts.Vallelio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Host;
using UnityEngine.UI;

namespace Example
{
    public static class Tutorial
    {
        private static GameObject prefab;

        /// <summary>The player's tutorial controller, and the tutorial prefab.</summary>
        public static void Player(Prefabs assets, GameObject player)
        {
            var controller = player.AddComponent<TutorialPlayerController>();
            Engine.Set(controller, "crown", player.transform.Find("Crown").gameObject);
            Engine.Set(controller, "textFadeSpeed", 5f);
            Engine.Set(controller, "leaderboardElement", assets.Reference("Leaderboard"));
            prefab = Engine.Prefab(Build);
        }

        /// <summary>
        /// Entering at the spawn: black bars, frozen, a welcome text; two seconds later the bars go, the player is
        /// freed, the text points at the portal and an arrow shows. The portal ends the tutorial and leads into the arena.
        /// </summary>
        private static GameObject Build()
        {
            var root = new GameObject("Tutorial");
            var script = root.AddComponent<TutorialScript>();
            var canvas = new GameObject("TutorialCanvas", typeof(RectTransform), typeof(Canvas));
            canvas.transform.SetParent(root.transform, false);
            canvas.transform.localPosition = new Vector3(0f, 4f, 0f);
            var text = Ui.Label(canvas.transform, "TutorialMessage", "");
            text.gameObject.AddComponent<CanvasGroup>().alpha = 0f;
            var arrow = Ui.Panel(canvas.transform, "Arrow", false);
            arrow.AddComponent<Text>().text = ">> portal >>";
            // The messages are read on the server and sent to the client's text.
            var messages = Ui.Panel(root.transform, "Messages", false);
            var welcome = Ui.Label(messages.transform, "Welcome", "Welcome! Hold on a moment...");
            var portalText = Ui.Label(messages.transform, "Go", "Now fly into the portal to join the game.");
            var collectText = Ui.Label(messages.transform, "Collect", "Fly over the experience to collect it.");
            var count = Ui.Label(messages.transform, "Count", "");
            var shootText = Ui.Label(messages.transform, "Shoot", "Now shoot the target!");
            Engine.Set(script, "objectIndex", new[] { text.gameObject, arrow });

            var spawn = Volume(root.transform, "Spawn", Vector3.zero,
                Event(0f, Actions.BlackBars), Event(0f, Actions.Freeze), Event(0f, Actions.SetText, welcome.gameObject, text.gameObject),
                Event(0f, Actions.ShowText, text.gameObject), Event(2f, Actions.UnBlackBars), Event(0f, Actions.Unfreeze),
                Event(0f, Actions.SetText, collectText.gameObject, text.gameObject));
            Engine.Set(script, "spawnPosition", spawn.transform);

            // Collect the experience ahead: the counter counts on the server, each pickup shows its count; then the target comes.
            var counter = root.AddComponent<XpPickupCounter>();
            counter.OnAllCollected = new UnityEvent();
            Engine.Set(counter, "text", count);
            Engine.Set(counter, "collectMessage", "Experience collected: {0}/{1}");
            var pickups = new XpSpawnPoint[3];
            for (var i = 0; i < pickups.Length; i++)
            {
                pickups[i] = At(root.transform, "Xp" + (i + 1), new Vector3(4f + 3f * i, 0f, 0f)).AddComponent<XpSpawnPoint>();
                Engine.Set(pickups[i], "spawnOnStart", true);
                Engine.Set(pickups[i], "worth", 5);
            }
            Engine.Set(counter, "xpSpawns", pickups);
            root.AddComponent<CollectedShown>().Shown = Played(At(root.transform, "Collected", Vector3.zero), Event(0f, Actions.SetText, count.gameObject, text.gameObject));
            var target = At(root.transform, "Target", new Vector3(16f, 4f, 0f)).AddComponent<PrefabSpawnPoint>();
            counter.OnAllCollected.AddListener(Played(At(root.transform, "AllCollected", Vector3.zero), Event(0f, Actions.SetText, shootText.gameObject, text.gameObject)).Trigger);
            counter.OnAllCollected.AddListener(target.Spawn);

            // Kill the target: then the portal.
            var killed = target.gameObject.AddComponent<SpawnedPlayerKilledEvent>();
            Engine.Set(killed, "spawner", target);
            Engine.Set(killed, "OnKilledEvent", new UnityEvent());
            ((UnityEvent)Engine.Get(killed, "OnKilledEvent")).AddListener(Played(At(root.transform, "Killed", Vector3.zero),
                Event(0f, Actions.SetText, portalText.gameObject, text.gameObject), Event(0f, Actions.SetActive, arrow)).Trigger);
            // Above the way to the target, so that the player comes to it once sent.
            var portal = Volume(root.transform, "Portal", new Vector3(20f, 12f, 0f), Event(0f, Actions.DestroyObject, arrow), Event(0f, Actions.EndTutorial));
            portal.tag = "Portal";
            Engine.Set(script, "portalScript", portal.AddComponent<PortalScript>());
            return root;
        }

        /// <summary>A volume that plays the events when the tutorial's player enters it.</summary>
        private static GameObject Volume(Transform root, string name, Vector3 at, params ScriptedEvent[] events)
        {
            var go = At(root, name, at);
            go.AddComponent<CircleCollider2D>().radius = 2f;
            var volume = go.AddComponent<TriggerVolume>();
            Engine.Set(volume, "onlyTriggerOnce", true);
            Engine.Set(volume, "objectTag", "Player");
            ((UnityEvent)Engine.Get(volume, "OnEnter")).AddListener(Played(go, events).Trigger);
            return go;
        }

        private static GameObject At(Transform root, string name, Vector3 at)
        {
            var go = new GameObject(name);
            go.transform.SetParent(root, false);
            go.transform.localPosition = at;
            return go;
        }

        /// <summary>The events, played on the tutorial's player when triggered.</summary>
        private static TutorialEvent Played(GameObject go, params ScriptedEvent[] events)
        {
            var played = go.AddComponent<TutorialEvent>();
            Engine.Set(played, "events", events);
            return played;
        }

        private static ScriptedEvent Event(float delay, Actions action, params GameObject[] objects)
        {
            var scripted = new ScriptedEvent();
            Engine.Set(scripted, "delay", delay);
            Engine.Set(scripted, "action", action);
            Engine.Set(scripted, "objectIndexParams", objects);
            return scripted;
        }

        /// <summary>Tutorials far above the arena, one beside the other; their portal leads to the arena's middle.</summary>
        private static void Game()
        {
            new GameObject("ClientTutorial").AddComponent<ClientTutorial>();
            var game = Object.FindObjectOfType<GameManager>();
            Engine.Set(game, "tutPrefab", prefab);
            Engine.Set(game, "tutPosition", new Vector3(0f, 200f, 0f));
            Engine.Set(game, "tutOffset", new Vector3(40f, 0f, 0f));
        }

        public static void Server(Settings settings)
        {
            Game();
            Engine.Set(prefab.transform.Find("Portal").GetComponent<PortalScript>(), "exitPortal", new GameObject("TutorialExit"));
            // The target to shoot: a player without a client.
            Engine.Set(prefab.transform.Find("Target").GetComponent<PrefabSpawnPoint>(), "prefab", Scenes.Assets.Player);
        }

        /// <summary>The start menu's tutorial button joins into the tutorial.</summary>
        public static void Client(Settings settings, Transform canvas)
        {
            var menu = Object.FindObjectOfType<PlayerStartMenu>();
            var button = (TutorialButton)Engine.Get(menu, "tutorialButton");
            button.GetComponent<Button>().onClick.AddListener(button.OnClick);
            button.GetComponent<Button>().onClick.AddListener(menu.Spawn);
        }

        /// <summary>The black bars over the screen, and a label that shows them and the frozen input.</summary>
        public static void ClientGame(Settings settings, Transform hud)
        {
            Game();
            var bars = Ui.Add<CameraBlackBars>(hud.parent, "BlackBars");
            Engine.Set(bars, "lerpSpeed", 0.5f);
            var display = hud.gameObject.AddComponent<TutorialDisplay>();
            display.Top = Bar(bars, "top", 1f, 0.9f, 0.1f);
            display.Bottom = Bar(bars, "bottom", -0.15f, 0f, 0.15f);
            display.Label = Ui.Label(hud, "Tutorial", "");
        }

        private static RectTransform Bar(CameraBlackBars bars, string side, float closed, float open, float height)
        {
            var bar = (RectTransform)Ui.Add<Image>(bars.transform, side + "BlackBar").transform;
            bar.anchorMin = new Vector2(0f, closed);
            bar.anchorMax = new Vector2(1f, closed + height);
            Engine.Set(bars, side + "BlackBar", bar);
            Engine.Set(bars, side + "MinLerpClose", bar.anchorMin);
            Engine.Set(bars, side + "MaxLerpClose", bar.anchorMax);
            Engine.Set(bars, side + "MinLerpOpen", new Vector2(0f, open));
            Engine.Set(bars, side + "MaxLerpOpen", new Vector2(1f, open + height));
            return bar;
        }
    }

    /// <summary>Shows how far the black bars cover the screen and whether the local player is frozen, as the screen would.</summary>
    public class TutorialDisplay : MonoBehaviour
    {
        public Text Label;
        public RectTransform Top, Bottom;

        private void Update()
        {
            var player = GameManager.LocalPlayer;
            var frozen = player != null && (bool)Engine.Get(player.GetComponent<PlayerInput>(), "frozen");
            Label.text = string.Format("Bars {0:F2} {1:F2}{2}", 1f - Top.anchorMin.y, Bottom.anchorMax.y, frozen ? " | frozen" : "");
        }
    }

    /// <summary>Each pickup collected shows the counter's text on the player's screen (the counter counts on the server).</summary>
    public class CollectedShown : MonoBehaviour
    {
        public TutorialEvent Shown;

        private void Awake()
        {
            GetComponent<XpPickupCounter>().OnCollectedXp += Shown.Trigger;
        }
    }
}
