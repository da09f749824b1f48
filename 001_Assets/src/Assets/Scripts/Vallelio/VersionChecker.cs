/*
 * Checks, each time the hot client starts, that the client's major version matches the server's.
 * Start subscribes to that event, which registers CheckVersion for VersionCheck messages. A
 * mismatch shows a fatal popup with the store link, and a match sets VersionPassed. The object
 * survives scene loads, and Awake sets UpdateLink to googlePlayLink; ServerJoiner's timeout popup
 * uses that link too.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Vallelio {
    public class VersionChecker : MonoBehaviour {
        [SerializeField] string webMessage;
        [SerializeField] string mobileMessage;
        [SerializeField] string googlePlayLink;
        [SerializeField] string appStoreLink;

        public static bool VersionPassed { get; private set; }
        public static string UpdateLink {get; private set; }

        private void Awake() {
            DontDestroyOnLoad(gameObject);
            UpdateLink = googlePlayLink;
        }

        public void CheckVersion(NetworkMessage netMsg) {
            var msg = netMsg.ReadMessage<VersionMessage>();

            // System.Version needs at least major and minor parts, so both strings must look like
            // "2.3" or longer. Example: client 2.3.1 against server 2.5 passes; 3.0 against 2.9
            // shows the popup.
            Version clientVersion = new Version(Application.version);
            Version serverVersion = new Version(msg.Version);

            // The only important thing is the first number for now
            if (clientVersion.Major != serverVersion.Major) {
                ConnectionStatus.Instance.PopupFatal(mobileMessage , UpdateLink);
            }
            else {
                VersionPassed = true;
            }
        }

        public void OnHotStartClient() {
            HotNetworkManager.Instance.client.RegisterHandler((short) MsgGroup.VersionCheck, CheckVersion);
        }

        void Start() {
            HotNetworkManager.Instance.OnHotStartClient += OnHotStartClient;
        }
    }
}
