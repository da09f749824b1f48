// Stand-in for Unity's UNET (UnityEngine.Networking): NetworkManager (start/stop, the server and client callbacks) and NetworkStartPosition.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking;

// Starts the server or a client and turns their system messages into the virtual callbacks
// (OnServerConnect, OnServerAddPlayer, OnClientConnect, ...), with UNET's default behaviour.
[AddComponentMenu("Network/NetworkManager")]
public class NetworkManager : MonoBehaviour
{
    [SerializeField] private int m_NetworkPort = 7777;
    [SerializeField] private string m_NetworkAddress = "localhost";
    [SerializeField] private GameObject m_PlayerPrefab;
    [SerializeField] private bool m_AutoCreatePlayer = true;
    [SerializeField] private string m_OnlineScene = "";
    [SerializeField] private string m_OfflineScene = "";
    [SerializeField] private List<GameObject> m_SpawnPrefabs = new List<GameObject>();
    [SerializeField] private int m_MaxConnections = 4;

    [NonSerialized] public NetworkClient client;
    [NonSerialized] public bool isNetworkActive;

    public static NetworkManager singleton;
    public static string networkSceneName = "";

    public int networkPort { get => m_NetworkPort; set => m_NetworkPort = value; }
    public string networkAddress { set => m_NetworkAddress = value; }
    public GameObject playerPrefab { get => m_PlayerPrefab; set => m_PlayerPrefab = value; }
    public bool autoCreatePlayer { set => m_AutoCreatePlayer = value; }
    public string onlineScene { set => m_OnlineScene = value; }
    public string offlineScene { set => m_OfflineScene = value; }
    public List<GameObject> spawnPrefabs => m_SpawnPrefabs;
    public int maxConnections { get => m_MaxConnections; set => m_MaxConnections = value; }

    // Players of all server connections.
    public int numPlayers
    {
        get
        {
            var count = 0;
            foreach (var conn in NetworkServer.connections)
                if (conn != null)
                    foreach (var player in conn.playerControllers)
                        if (player.IsValid) count++;
            return count;
        }
    }

    internal static void ResetStatics()
    {
        singleton = null;
        networkSceneName = "";
    }

    private void Awake() => InitializeSingleton();

    // The first one is the singleton and is not destroyed on load; a later one destroys itself.
    private void InitializeSingleton()
    {
        if (singleton != null && singleton == this) return;
        if (singleton != null)
        {
            Debug.Log("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will not be used.");
            Destroy(gameObject);
            return;
        }
        singleton = this;
        // Every first manager persists across scene loads in this stub, whereas UNET calls
        // DontDestroyOnLoad only when the manager's dontDestroyOnLoad setting is on (its default).
        DontDestroyOnLoad(gameObject);
    }

    public bool StartServer()
    {
        InitializeSingleton();
        OnStartServer();
        // The script CRC check is always switched on here, whereas UNET copies the manager's
        // scriptCRCCheck setting (default true).
        NetworkCRC.scriptCRCCheck = true;
        NetworkServer.s_MaxConnections = m_MaxConnections;
        if (!NetworkServer.Listen(m_NetworkPort))
        {
            Debug.LogError("StartServer listen failed.");
            return false;
        }
        NetworkServer.RegisterHandler(MsgType.Connect, OnServerConnectInternal);
        NetworkServer.RegisterHandler(MsgType.Disconnect, OnServerDisconnectInternal);
        NetworkServer.RegisterHandler(MsgType.Ready, OnServerReadyMessageInternal);
        NetworkServer.RegisterHandler(MsgType.AddPlayer, OnServerAddPlayerMessageInternal);
        NetworkServer.RegisterHandler(MsgType.RemovePlayer, OnServerRemovePlayerMessageInternal);
        NetworkServer.RegisterHandler(MsgType.Error, OnServerErrorInternal);
        isNetworkActive = true;
        // This stub never moves the server to the online scene, whereas UNET's StartServer calls
        // ServerChangeScene when onlineScene is set and differs from the current and offline
        // scenes, spawning only after that load. Here scene objects are spawned right away in
        // whatever scene is loaded.
        NetworkServer.SpawnObjects();
        return true;
    }

    public NetworkClient StartClient()
    {
        InitializeSingleton();
        isNetworkActive = true;
        client = new NetworkClient();
        client.RegisterHandler(MsgType.Connect, OnClientConnectInternal);
        client.RegisterHandler(MsgType.Disconnect, OnClientDisconnectInternal);
        client.RegisterHandler(MsgType.NotReady, OnClientNotReadyMessageInternal);
        client.RegisterHandler(MsgType.Error, OnClientErrorInternal);
        if (m_PlayerPrefab != null) ClientScene.RegisterPrefab(m_PlayerPrefab);
        foreach (var prefab in m_SpawnPrefabs)
            if (prefab != null) ClientScene.RegisterPrefab(prefab);
        if (string.IsNullOrEmpty(m_NetworkAddress))
        {
            Debug.LogError("Must set the Network Address field in the manager");
            return null;
        }
        client.Connect(m_NetworkAddress, m_NetworkPort);
        OnStartClient(client);
        return client;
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
        // The client leaves the online scene for the offline one (not when it never got online).
        if (!string.IsNullOrEmpty(m_OfflineScene) && networkSceneName != "" && networkSceneName != m_OfflineScene)
        {
            SceneManagement.SceneManager.LoadScene(m_OfflineScene);
            networkSceneName = m_OfflineScene;
        }
    }

    public bool IsClientConnected() => client != null && client.isConnected;

    // Start positions come from NetworkStartPosition components, which no scene has.
    public Transform GetStartPosition() => null;

    private void OnServerConnectInternal(NetworkMessage netMsg) => OnServerConnect(netMsg.conn);
    private void OnServerDisconnectInternal(NetworkMessage netMsg) => OnServerDisconnect(netMsg.conn);
    private void OnServerReadyMessageInternal(NetworkMessage netMsg) => OnServerReady(netMsg.conn);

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
        netMsg.conn.GetPlayerController(msg.playerControllerId, out var player);
        OnServerRemovePlayer(netMsg.conn, player);
        netMsg.conn.RemovePlayerController(msg.playerControllerId);
    }

    private void OnServerErrorInternal(NetworkMessage netMsg) => OnServerError(netMsg.conn, netMsg.ReadMessage<ErrorMessage>().errorCode);
    private void OnClientConnectInternal(NetworkMessage netMsg)
    {
        var conn = netMsg.conn;
        if (string.IsNullOrEmpty(m_OnlineScene)) { OnClientConnect(conn); return; }
        // The online scene loads first (UNET: the server's scene message), then OnClientConnect.
        UnityEngine.Events.UnityAction<SceneManagement.Scene, SceneManagement.LoadSceneMode> loaded = null;
        loaded = (scene, mode) =>
        {
            SceneManagement.SceneManager.sceneLoaded -= loaded;
            // UNET makes no closed connection ready: only the client's live one.
            if (client != null && client.connection == conn) OnClientConnect(conn);
        };
        SceneManagement.SceneManager.sceneLoaded += loaded;
        SceneManagement.SceneManager.LoadScene(m_OnlineScene);
        networkSceneName = m_OnlineScene;
    }
    private void OnClientDisconnectInternal(NetworkMessage netMsg) => OnClientDisconnect(netMsg.conn);

    private void OnClientNotReadyMessageInternal(NetworkMessage netMsg)
    {
        ClientScene.SetNotReady();
        OnClientNotReady(netMsg.conn);
    }

    private void OnClientErrorInternal(NetworkMessage netMsg) => OnClientError(netMsg.conn, netMsg.ReadMessage<ErrorMessage>().errorCode);

    public virtual void OnServerConnect(NetworkConnection conn) { }

    public virtual void OnServerDisconnect(NetworkConnection conn)
    {
        NetworkServer.DestroyPlayersForConnection(conn);
        if (conn.lastError != NetworkError.Ok) Debug.LogError("ServerDisconnected due to error: " + conn.lastError);
    }

    public virtual void OnServerReady(NetworkConnection conn) => NetworkServer.SetClientReady(conn);

    public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader) => OnServerAddPlayerInternal(conn, playerControllerId);
    public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId) => OnServerAddPlayerInternal(conn, playerControllerId);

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
        if (conn.GetPlayerController(playerControllerId, out var existing) && existing.gameObject != null)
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

    // Default: become ready and, when autoCreatePlayer, ask for player 0.
    public virtual void OnClientConnect(NetworkConnection conn)
    {
        // UNET's default readies and adds player 0 here only when no online scene is set (or it
        // equals the offline scene), otherwise leaving it to OnClientSceneChanged. This stub
        // always does both, because OnClientConnectInternal calls this method only after the
        // online scene has finished loading.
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

    public virtual void OnStartServer() { }
    public virtual void OnStartClient(NetworkClient client) { }
    public virtual void OnStopClient() { }
}
