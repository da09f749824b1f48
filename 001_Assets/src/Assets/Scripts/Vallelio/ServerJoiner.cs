/*
 * Gets the client onto a game server, either automatically through matchmaking or from an address
 * the player types. The automatic path fetches a list of matchmaker hosts, queries them all at
 * once and takes the first answer. If none answers it falls back to a single fixed host, then
 * parses the JSON reply into ServerData and connects. Every connection attempt goes through
 * ConnectNow, which starts a timeout popup that only a successful client connect cancels. Start
 * decides when the automatic path runs: after the store closes if a StoreManager exists, otherwise
 * at once when autoConnect is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Developer;
using Assets.Scripts.Store;
using Assets.Scripts.Utilities;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Assets.Scripts.Vallelio {
    public class ServerJoiner : MonoBehaviour {
        /// <summary>
        /// URL of a plain-text list of matchmaker hosts, one per line.
        /// </summary>
        [SerializeField] string mmServerList;
        [SerializeField] string amazonServer;
        /// <summary>
        /// Appended straight after the host name, so it needs its own leading colon.
        /// </summary>
        [SerializeField] string mmPort;
        [SerializeField] string standardServerPath;
        [SerializeField] string webServerPath;
        [SerializeField] GameObject startMenu;
        [SerializeField] bool autoConnect;
        [SerializeField] InputField address;
        [SerializeField] ConnectionStatus status;
        [SerializeField] float connectTimeout;
        /// <summary>
        /// PlayerPrefs key under which Join saves the typed address and Start restores it.
        /// </summary>
        [SerializeField] string savedAddressKey = "previous-server-address";
        [SerializeField] string debugStr;

        public bool AutoConnect { get { return autoConnect; } }

        private HotNetworkManager manager;
        /// <summary>
        /// Set by ConnectAuto; while it is set, further ConnectAuto calls return at once.
        /// </summary>
        private bool connecting;
        /// <summary>
        /// Handle of the running Timeout coroutine, kept so a newer attempt or a successful connect
        /// can stop it.
        /// </summary>
        private Coroutine timeout;

        public void StartConnection(ServerData serverData) {
            // Direct connections use the server's gamePort; matchmaker results use its port
            // instead.
            ConnectToServer(serverData, true);
        }

        public void StartConnectionMatchmaker(string mmPath) {
            StartCoroutine( ConnectionMatchmaker(mmPath) );
        }

        private IEnumerator ConnectionMatchmaker(string path) {
            UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Get(mmServerList);
            yield return www.Send();

            string matchmaker = "http://"+ amazonServer + mmPort + path;

            string serverIp = String.Empty;
            string serverJson = String.Empty;

            // Only a successful 200 reply is split into hosts. Otherwise the list step is skipped
            // and the fallback below runs.
            if (!www.isError && www.responseCode == 200) {
                string[] addresses = www.downloadHandler.text.Split('\n');
                yield return StartCoroutine( QueryMatchmakers(addresses, path, (ip, json)=> { serverIp = ip; serverJson = json; } ) );
            }
            www.Dispose();

            // Use AWS if matchmaker query resulted in nothing
            if (serverJson == string.Empty) {
                serverIp = amazonServer;
                yield return StartCoroutine( QueryAmazon(matchmaker, (json)=> serverJson = json ));
            }

            // We couldn't connect!
            if (serverJson == String.Empty) {
                status.PopupFatal("Unable to connect to the matchmaking server. Try restarting the game or come back later!", string.Empty);
                yield break;
            }

            // If we have a connection
            ServerData serverData = JsonUtility.FromJson<ServerData>(serverJson);
            // A matchmaker on the game server's own machine may report a loopback address. It is
            // replaced by the host that answered, which is amazonServer after the fallback.
            if (serverData.ip == "127.0.0.1" || serverData.ip == "localhost") {
                serverData.ip = serverIp;
            }

            Debug.Log("Attempting to connect to " + serverData.ip);
            ConnectToServer(serverData, false);
        }

        /// <summary>
        /// Requests start together and are polled each frame. The first one that finishes without
        /// an error supplies both the host and the body.
        /// </summary>
        private IEnumerator QueryMatchmakers(string[] addresses, string path, Action<string, string> callback) {
            WWW[] wwws = new WWW[addresses.Length];
            for (int i = 0; i < addresses.Length; i++) {
                wwws[i] = new WWW("http://" + addresses[i] + mmPort + path);
            }

            // Give connection 10 secs to resolve, check for validity
            float time = 0;
            string ip = string.Empty;
            string response = string.Empty;

            // Elapsed time is summed from Time.deltaTime, so it follows scaled game time. If the
            // limit passes with no answer, the callback gets two empty strings.
            while (response == string.Empty && time < 10f) {
                for (int i = 0; i < wwws.Length; i++) {
                    WWW www = wwws[i];

                    // A request that finished with an error is passed over, and the others keep
                    // being polled.
                    if(www.isDone) {
                        if (www.error.IsNullOrEmpty()){
                            ip = addresses[i];
                            response = www.text;
                            break;
                        }
                    }
                }
                time += Time.deltaTime;
                yield return null;
            }

            // All requests, finished or not, are disposed before the result is handed back.
            foreach (WWW www in wwws)
                www.Dispose();
            callback(ip, response);
        }

        /// <summary>
        /// Polls with no time limit until the request ends. An error or an empty body reports an
        /// empty string, which makes the caller show the fatal popup.
        /// </summary>
        private IEnumerator QueryAmazon(string mm, Action<string> callback) {
            WWW request = new WWW(mm);
            while(!request.isDone) {
                yield return null;
            }

            // If error or empty, return nothing!
            if ( !request.error.IsNullOrEmpty() || request.text.IsNullOrEmpty() ) {
                Debug.Log("Error: " + request.error);
                Debug.Log("Request text: " + request.text);
                callback(string.Empty);
                yield break;
            }

            callback(request.text);
        }

        private void ConnectToServer(ServerData server, bool useGamePort = false) {
            string address = server.ip.ToLower();
            manager.networkAddress = address;
            manager.networkPort = useGamePort ? server.gamePort : server.port;
            SetTransport();

            ModularTransport.MaxConnections = 1;
            ConnectNow();
        }

        private void Awake() {
            // Release builds always auto-connect. A WebGL page whose URL contains debugStr turns
            // it off again; that check runs second, so it wins.
            if(!Debug.isDebugBuild) {
                autoConnect = true;
            }

            if (Application.platform == RuntimePlatform.WebGLPlayer && Application.absoluteURL.ToLower().Contains(debugStr)) {
                autoConnect = false;
            }
        }

        void Start() {
            manager = HotNetworkManager.Instance;
            // Subscribed so a successful connection can cancel the timeout.
            manager.OnClientConnectEvent += ClientConnect;

            if (PlayerPrefs.HasKey(savedAddressKey)) {
                address.text = PlayerPrefs.GetString(savedAddressKey);
            }

            startMenu.SetActive(autoConnect);
            // When a store is present, the automatic connect waits for its closing event
            // regardless of autoConnect.
            if (StoreManager.Instance != null) {
                StoreManager.Instance.OnStoreClosed += ConnectAuto;
            } else {
                if (autoConnect) {
                    ConnectAuto();
                }
            }
        }

        private void ClientConnect(NetworkConnection networkConnection) {
            // The handler stays on the manager's event, so it can fire after this component is
            // destroyed; Unity's overloaded null check catches that. It does nothing on a server
            // or when no timeout is running.
            if (!NetworkServer.active && timeout != null && this != null) {
                StopCoroutine(timeout);
                timeout = null;
            }
        }

        public void ConnectAuto() {

            if (connecting) return;

            SceneElements.SceneElements.Clear();
            connecting = true;

            if(StoreManager.Instance != null) {
                // Unsubscribing makes the store-close event trigger this only once.
                StoreManager.Instance.OnStoreClosed -= ConnectAuto;
            }

            StartConnectionMatchmaker(standardServerPath);
        }

        /// <summary>
        /// Joins from the address field. Input of the form "name:7777" sets both host and port,
        /// while a missing or non-numeric port leaves the manager's current port in place. The text
        /// is saved to PlayerPrefs before parsing, even if it proves invalid.
        /// </summary>
        public void Join() {
            SceneElements.SceneElements.Clear();
            PlayerPrefs.SetString(savedAddressKey, address.text);
            string[] addressParts = this.address.text.Split(':');
            manager.networkAddress = addressParts[0];
            int port;
            if (addressParts.Length > 1 && int.TryParse(addressParts[1], out port))
                manager.networkPort = port;
            SetTransport();
            ConnectNow();
        }

        private void SetTransport() {
            ModularTransport.Transport = new DefaultNetworkTransport(NetworkTransport.GetConnectionInfo);
        }

        private void ConnectNow() {
            ModularTransport.MaxConnections = 1;
            // A previous timeout is stopped so only one popup timer runs per attempt.
            if(timeout != null) {
                StopCoroutine(timeout);
            }
            timeout = StartCoroutine(Timeout());
            manager.StartClient();
            // These subscriptions are added on each attempt, and Cleanup removes one pair after a
            // disconnect or error.
            manager.OnClientDisconnectEvent += OnDisconnect;
            manager.OnClientErrorEvent += OnDisconnect;
        }

        private IEnumerator Timeout () {
            // Shows a fatal popup pointing to VersionChecker.UpdateLink unless ClientConnect stops
            // this within connectTimeout seconds.
            yield return new WaitForSeconds(connectTimeout);

            ConnectionStatus.Instance.PopupFatal("Unable to connect to server! You may need to update the game, tap here", VersionChecker.UpdateLink);
        }

        private void OnDisconnect() {
            Cleanup();
        }

        private void Cleanup() {
            manager.OnClientDisconnectEvent -= OnDisconnect;
            manager.OnClientErrorEvent -= OnDisconnect;
        }
    }
}
