// Stand-in for Unity's UNET (UnityEngine.Networking): NetworkManager (start/stop, the server and client callbacks) and NetworkStartPosition.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    public enum PlayerSpawnMethod { Random, RoundRobin }

    /// <summary>
    /// Starts the server or a client and turns their system messages into the virtual callbacks
    /// (OnServerConnect, OnServerAddPlayer, OnClientConnect, ...), with UNET's default behaviour.
    /// </summary>
    [AddComponentMenu("Network/NetworkManager")]
    public class NetworkManager : MonoBehaviour
    {
        [SerializeField] private int m_NetworkPort = 7777;
        [SerializeField] private bool m_ServerBindToIP;
        [SerializeField] private string m_ServerBindAddress = "";
        [SerializeField] private string m_NetworkAddress = "localhost";
        [SerializeField] private bool m_DontDestroyOnLoad = true;
        [SerializeField] private bool m_RunInBackground = true;
        [SerializeField] private bool m_ScriptCRCCheck = true;
        [SerializeField] private float m_MaxDelay = 0.01f;
        [SerializeField] private GameObject m_PlayerPrefab;
        [SerializeField] private bool m_AutoCreatePlayer = true;
        [SerializeField] private PlayerSpawnMethod m_PlayerSpawnMethod;
        [SerializeField] private string m_OfflineScene = "";
        [SerializeField] private string m_OnlineScene = "";
        [SerializeField] private List<GameObject> m_SpawnPrefabs = new List<GameObject>();
        [SerializeField] private int m_MaxConnections = 4;

        [NonSerialized] public NetworkClient client;
        [NonSerialized] public bool isNetworkActive;

        public static NetworkManager singleton;
        public static string networkSceneName = "";

        private static readonly List<Transform> s_StartPositions = new List<Transform>();
        private static int s_StartPositionIndex;

        public int networkPort { get { return m_NetworkPort; } set { m_NetworkPort = value; } }
        public bool serverBindToIP { get { return m_ServerBindToIP; } set { m_ServerBindToIP = value; } }
        public string serverBindAddress { get { return m_ServerBindAddress; } set { m_ServerBindAddress = value; } }
        public string networkAddress { get { return m_NetworkAddress; } set { m_NetworkAddress = value; } }
        public bool dontDestroyOnLoad { get { return m_DontDestroyOnLoad; } set { m_DontDestroyOnLoad = value; } }
        public bool runInBackground { get { return m_RunInBackground; } set { m_RunInBackground = value; } }
        public bool scriptCRCCheck { get { return m_ScriptCRCCheck; } set { m_ScriptCRCCheck = value; } }
        public float maxDelay { get { return m_MaxDelay; } set { m_MaxDelay = value; } }
        public GameObject playerPrefab { get { return m_PlayerPrefab; } set { m_PlayerPrefab = value; } }
        public bool autoCreatePlayer { get { return m_AutoCreatePlayer; } set { m_AutoCreatePlayer = value; } }
        public PlayerSpawnMethod playerSpawnMethod { get { return m_PlayerSpawnMethod; } set { m_PlayerSpawnMethod = value; } }
        public string offlineScene { get { return m_OfflineScene; } set { m_OfflineScene = value; } }
        public string onlineScene { get { return m_OnlineScene; } set { m_OnlineScene = value; } }
        public List<GameObject> spawnPrefabs { get { return m_SpawnPrefabs; } }
        public int maxConnections { get { return m_MaxConnections; } set { m_MaxConnections = value; } }
        public List<Transform> startPositions { get { return s_StartPositions; } }

        /// <summary>Players of all server connections.</summary>
        public int numPlayers
        {
            get
            {
                var count = 0;
                foreach (var conn in NetworkServer.connections)
                {
                    if (conn == null) continue;
                    foreach (var player in conn.playerControllers)
                        if (player.IsValid) count++;
                }
                return count;
            }
        }

        internal static void ResetStatics()
        {
            singleton = null;
            networkSceneName = "";
            s_StartPositions.Clear();
            s_StartPositionIndex = 0;
        }

        private void Awake()
        {
            InitializeSingleton();
        }

        private void InitializeSingleton()
        {
            if (singleton != null && singleton == this) return;
            if (m_DontDestroyOnLoad)
            {
                if (singleton != null)
                {
                    Debug.Log("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will not be used.");
                    Destroy(gameObject);
                    return;
                }
                singleton = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                singleton = this;
            }
        }

        #region Start and stop

        public bool StartServer()
        {
            InitializeSingleton();
            OnStartServer();
            NetworkCRC.scriptCRCCheck = m_ScriptCRCCheck;
            NetworkServer.s_MaxConnections = m_MaxConnections;
            var listening = m_ServerBindToIP && !string.IsNullOrEmpty(m_ServerBindAddress)
                ? NetworkServer.Listen(m_ServerBindAddress, m_NetworkPort)
                : NetworkServer.Listen(m_NetworkPort);
            if (!listening)
            {
                Debug.LogError("StartServer listen failed.");
                return false;
            }
            RegisterServerMessages();
            isNetworkActive = true;
            NetworkServer.SpawnObjects();
            return true;
        }

        private void RegisterServerMessages()
        {
            NetworkServer.RegisterHandler(MsgType.Connect, OnServerConnectInternal);
            NetworkServer.RegisterHandler(MsgType.Disconnect, OnServerDisconnectInternal);
            NetworkServer.RegisterHandler(MsgType.Ready, OnServerReadyMessageInternal);
            NetworkServer.RegisterHandler(MsgType.AddPlayer, OnServerAddPlayerMessageInternal);
            NetworkServer.RegisterHandler(MsgType.RemovePlayer, OnServerRemovePlayerMessageInternal);
            NetworkServer.RegisterHandler(MsgType.Error, OnServerErrorInternal);
        }

        public NetworkClient StartClient()
        {
            InitializeSingleton();
            isNetworkActive = true;
            client = new NetworkClient();
            RegisterClientMessages(client);
            if (string.IsNullOrEmpty(m_NetworkAddress))
            {
                Debug.LogError("Must set the Network Address field in the manager");
                return null;
            }
            client.Connect(m_NetworkAddress, m_NetworkPort);
            OnStartClient(client);
            return client;
        }

        private void RegisterClientMessages(NetworkClient c)
        {
            c.RegisterHandler(MsgType.Connect, OnClientConnectInternal);
            c.RegisterHandler(MsgType.Disconnect, OnClientDisconnectInternal);
            c.RegisterHandler(MsgType.NotReady, OnClientNotReadyMessageInternal);
            c.RegisterHandler(MsgType.Error, OnClientErrorInternal);
            if (m_PlayerPrefab != null) ClientScene.RegisterPrefab(m_PlayerPrefab);
            foreach (var prefab in m_SpawnPrefabs)
                if (prefab != null) ClientScene.RegisterPrefab(prefab);
        }

        public virtual NetworkClient StartHost()
        {
            Debug.LogError("StartHost: a host (server and client in one world) is not supported by the stand-in; start a server and a separate client.");
            return null;
        }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            OnStopServer();
            NetworkServer.Shutdown();
            isNetworkActive = false;
        }

        public void StopClient()
        {
            OnStopClient();
            ClientScene.DestroyAllClientObjects();
            if (client != null)
            {
                client.Disconnect();
                client.Shutdown();
                client = null;
            }
            if (!NetworkServer.active) isNetworkActive = false;
        }

        public virtual void StopHost()
        {
            OnStopHost();
            StopServer();
            StopClient();
        }

        public bool IsClientConnected() { return client != null && client.isConnected; }

        #endregion

        #region Start positions

        public static void RegisterStartPosition(Transform start) { s_StartPositions.Add(start); }
        public static void UnRegisterStartPosition(Transform start) { s_StartPositions.Remove(start); }

        public Transform GetStartPosition()
        {
            s_StartPositions.RemoveAll(t => t == null);
            if (s_StartPositions.Count == 0) return null;
            if (m_PlayerSpawnMethod == PlayerSpawnMethod.Random)
                return s_StartPositions[Random.Range(0, s_StartPositions.Count)];
            if (s_StartPositionIndex >= s_StartPositions.Count) s_StartPositionIndex = 0;
            return s_StartPositions[s_StartPositionIndex++];
        }

        #endregion

        #region System messages to callbacks

        private void OnServerConnectInternal(NetworkMessage netMsg) { OnServerConnect(netMsg.conn); }

        private void OnServerDisconnectInternal(NetworkMessage netMsg) { OnServerDisconnect(netMsg.conn); }

        private void OnServerReadyMessageInternal(NetworkMessage netMsg) { OnServerReady(netMsg.conn); }

        private void OnServerAddPlayerMessageInternal(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<AddPlayerMessage>();
            if (msg.msgSize != 0)
                OnServerAddPlayer(netMsg.conn, msg.playerControllerId, new NetworkReader(msg.msgData));
            else
                OnServerAddPlayer(netMsg.conn, msg.playerControllerId);
        }

        private void OnServerRemovePlayerMessageInternal(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<RemovePlayerMessage>();
            PlayerController player;
            netMsg.conn.GetPlayerController(msg.playerControllerId, out player);
            OnServerRemovePlayer(netMsg.conn, player);
            netMsg.conn.RemovePlayerController(msg.playerControllerId);
        }

        private void OnServerErrorInternal(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<ErrorMessage>();
            OnServerError(netMsg.conn, msg.errorCode);
        }

        private void OnClientConnectInternal(NetworkMessage netMsg) { OnClientConnect(netMsg.conn); }

        private void OnClientDisconnectInternal(NetworkMessage netMsg) { OnClientDisconnect(netMsg.conn); }

        private void OnClientNotReadyMessageInternal(NetworkMessage netMsg)
        {
            ClientScene.SetNotReady();
            OnClientNotReady(netMsg.conn);
        }

        private void OnClientErrorInternal(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<ErrorMessage>();
            OnClientError(netMsg.conn, msg.errorCode);
        }

        #endregion

        #region Server callbacks

        public virtual void OnServerConnect(NetworkConnection conn) { }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            NetworkServer.DestroyPlayersForConnection(conn);
            if (conn.lastError != NetworkError.Ok) Debug.LogError("ServerDisconnected due to error: " + conn.lastError);
        }

        public virtual void OnServerReady(NetworkConnection conn)
        {
            NetworkServer.SetClientReady(conn);
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader)
        {
            OnServerAddPlayerInternal(conn, playerControllerId);
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            OnServerAddPlayerInternal(conn, playerControllerId);
        }

        private void OnServerAddPlayerInternal(NetworkConnection conn, short playerControllerId)
        {
            if (m_PlayerPrefab == null)
            {
                Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
                return;
            }
            if (m_PlayerPrefab.GetComponent<NetworkIdentity>() == null)
            {
                Debug.LogError("The PlayerPrefab does not have a NetworkIdentity. Please add a NetworkIdentity to the player prefab.");
                return;
            }
            PlayerController existing;
            if (conn.GetPlayerController(playerControllerId, out existing) && existing.gameObject != null)
            {
                Debug.LogError("There is already a player at that playerControllerId for this connections.");
                return;
            }
            var start = GetStartPosition();
            var player = start != null
                ? Instantiate(m_PlayerPrefab, start.position, start.rotation)
                : Instantiate(m_PlayerPrefab, Vector3.zero, Quaternion.identity);
            NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
        }

        public virtual void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
        {
            if (player != null && player.gameObject != null) NetworkServer.Destroy(player.gameObject);
        }

        public virtual void OnServerError(NetworkConnection conn, int errorCode) { }

        #endregion

        #region Client callbacks

        /// <summary>Default: become ready and, when autoCreatePlayer, ask for player 0.</summary>
        public virtual void OnClientConnect(NetworkConnection conn)
        {
            if (string.IsNullOrEmpty(m_OnlineScene) || m_OnlineScene == m_OfflineScene)
            {
                ClientScene.Ready(conn);
                if (m_AutoCreatePlayer) ClientScene.AddPlayer(0);
                return;
            }
            // The online scene loads first (UNET: the server's scene message), then the client is ready.
            UnityEngine.Events.UnityAction<SceneManagement.Scene, SceneManagement.LoadSceneMode> loaded = null;
            loaded = (scene, mode) =>
            {
                SceneManagement.SceneManager.sceneLoaded -= loaded;
                OnClientSceneChanged(conn);
            };
            SceneManagement.SceneManager.sceneLoaded += loaded;
            SceneManagement.SceneManager.LoadScene(m_OnlineScene);
        }

        public virtual void OnClientSceneChanged(NetworkConnection conn)
        {
            ClientScene.Ready(conn);
            if (m_AutoCreatePlayer) ClientScene.AddPlayer(0);
        }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
            StopClient();
            if (conn.lastError != NetworkError.Ok) Debug.LogError("ClientDisconnected due to error: " + conn.lastError);
        }

        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }

        public virtual void OnClientNotReady(NetworkConnection conn) { }

        #endregion

        #region Start/stop callbacks

        public virtual void OnStartHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient(NetworkClient client) { }
        public virtual void OnStopServer() { }
        public virtual void OnStopClient() { }
        public virtual void OnStopHost() { }

        #endregion
    }

    /// <summary>Registers its transform as a start position for NetworkManager.GetStartPosition.</summary>
    [DisallowMultipleComponent]
    public class NetworkStartPosition : MonoBehaviour
    {
        public void Awake() { NetworkManager.RegisterStartPosition(transform); }
        public void OnDestroy() { NetworkManager.UnRegisterStartPosition(transform); }
    }
}
