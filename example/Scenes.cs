// The scenes that Unity would load, built in code: only the objects the jobs need, their
// serialized fields set as the inspector would.
using Assets.Scripts.Vallelio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Host;
using UnityEngine.UI;

namespace Example
{
    public static class Scenes
    {
        public static void Server(Settings settings)
        {
            var manager = Manager(settings);
            var dedicated = new GameObject("DedicatedServer");
            Engine.Set(dedicated.AddComponent<Server>(), "manager", manager);
            Engine.Set(dedicated.AddComponent<DedicatedServer>(), "manager", manager);
            new GameObject("PlayerTags").AddComponent<PlayerTagServer>();
            Operations.Server(settings, manager);
        }

        public static void Client(Settings settings)
        {
            Manager(settings);
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;

            var popup = Ui.Panel(canvas, "Popup", false);
            var status = Ui.Add<ConnectionStatus>(canvas, "ConnectionStatus");
            Engine.Set(status, "popup", popup);
            Engine.Set(status, "display", Ui.Label(popup.transform, "PopupText", ""));
            Engine.Set(Ui.Add<VersionChecker>(canvas, "VersionChecker"), "mobileMessage", "A new version of the game is out: tap here to update");

            var startMenu = Ui.Panel(canvas, "StartMenu", false);
            var nameInput = Ui.Input(startMenu.transform, "Name");
            var tags = Ui.Panel(startMenu.transform, "Tags", false);
            var tagClient = tags.AddComponent<PlayerTagClient>();
            tags.AddComponent<Dropdown>();
            Engine.Set(tagClient, "input", nameInput);
            nameInput.onEndEdit.AddListener(text => tagClient.InputChanged());

            var joinMenu = Ui.Panel(canvas, "JoinMenu", true);
            var joiner = joinMenu.AddComponent<ServerJoiner>();
            Engine.Set(joiner, "startMenu", startMenu);
            Engine.Set(joiner, "address", Ui.Input(joinMenu.transform, "Address"));
            Engine.Set(joiner, "status", status);
            Engine.Set(joiner, "connectTimeout", 10f);
            // The matchmaker and its server list are the game's web servers: the stand-in in stubs/GameWeb.
            Engine.Set(joiner, "mmServerList", "http://" + settings.Web + "/matchmakers");
            Engine.Set(joiner, "amazonServer", settings.Web.Split(':')[0]);
            Engine.Set(joiner, "mmPort", settings.Web.Contains(":") ? ":" + settings.Web.Split(':')[1] : "");
            Engine.Set(joiner, "standardServerPath", "/server");
            Ui.Button(joinMenu.transform, "JoinButton", joiner.Join, () => startMenu.SetActive(true), () => tags.SetActive(true));
            DebugMenu.Client(settings, canvas, joiner);
            Operations.Client(settings, canvas);
        }

        private static HotNetworkManager Manager(Settings settings)
        {
            var manager = new GameObject("NetworkManager").AddComponent<HotNetworkManager>();
            manager.networkPort = settings.Port;
            Engine.Set(manager, "maxNameLength", 20);
            return manager;
        }
    }

    /// <summary>Builds UI objects.</summary>
    public static class Ui
    {
        public static GameObject Panel(Transform parent, string name, bool active)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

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

        public static Button Button(Transform parent, string name, params UnityAction[] onClick)
        {
            var button = Add<Button>(parent, name);
            foreach (var action in onClick) button.onClick.AddListener(action);
            return button;
        }
    }
}
