// Stand-in for Unity's UNET (UnityEngine.Networking): NetworkClient and ClientScene (the client's connection, ready state, players and spawned objects).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking;

public delegate GameObject SpawnDelegate(Vector3 position, NetworkHash128 assetId);
public delegate void UnSpawnDelegate(GameObject spawned);

// A client: Connect hands the address to the transport (NetworkBackend); the transport reports the
// connection with TransportConnected, which runs the MsgType.Connect handler. Handlers registered
// here get the messages that arrive on the connection.
public class NetworkClient
{
    private enum ConnectState { None, Connecting, Connected, Disconnected, Failed }

    private static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();
    private static bool s_IsActive;
    private static int s_NextConnectionId = 1;

    private readonly Dictionary<short, NetworkMessageDelegate> m_MessageHandlers = new Dictionary<short, NetworkMessageDelegate>();
    private NetworkConnection m_Connection;
    private ConnectState m_AsyncConnect = ConnectState.None;

    public static List<NetworkClient> allClients => s_Clients;
    public static bool active => s_IsActive;

    public string serverIp { get; private set; } = "";
    public int serverPort { get; private set; }
    public NetworkConnection connection => m_Connection;
    public Dictionary<short, NetworkMessageDelegate> handlers => m_MessageHandlers;
    public bool isConnected => m_AsyncConnect == ConnectState.Connected;

    public NetworkClient() => s_Clients.Add(this);

    internal static void ResetStatics()
    {
        s_Clients.Clear();
        s_IsActive = false;
        s_NextConnectionId = 1;
    }

    public void Connect(string serverIp, int serverPort)
    {
        s_IsActive = true;
        m_MessageHandlers[MsgType.Rpc] = ClientScene.OnRPCMessage;
        NetworkBackend.Current.RegisterClientHandlers(this);
        this.serverIp = serverIp;
        this.serverPort = serverPort;
        m_AsyncConnect = ConnectState.Connecting;
        m_Connection = new NetworkConnection();
        m_Connection.SetHandlers(m_MessageHandlers);
        m_Connection.Initialize(serverIp, 0, s_NextConnectionId++, null);
        if (!NetworkBackend.Current.Connect(this, serverIp, serverPort))
        {
            m_AsyncConnect = ConnectState.Failed;
            Debug.LogError("Connect failed to " + serverIp + ":" + serverPort);
        }
    }

    // Called by the transport when the connection to the server is up.
    internal void TransportConnected()
    {
        m_AsyncConnect = ConnectState.Connected;
        m_Connection.lastError = NetworkError.Ok;
        m_Connection.InvokeHandlerNoData(MsgType.Connect);
    }

    // Called by the transport when the connection closed (Ok) or broke.
    internal void TransportDisconnected(NetworkError error = NetworkError.Ok)
    {
        if (m_Connection == null) return;
        m_AsyncConnect = ConnectState.Disconnected;
        m_Connection.lastError = error;
        ClientScene.HandleClientDisconnect(m_Connection);
        m_Connection.InvokeHandlerNoData(MsgType.Disconnect);
    }

    // Called by the transport when connecting failed or the connection broke with an error.
    internal void TransportError(NetworkError error)
    {
        m_AsyncConnect = ConnectState.Failed;
        if (m_Connection == null) return;
        m_Connection.lastError = error;
        var writer = new NetworkWriter();
        new ErrorMessage { errorCode = (int)error }.Serialize(writer);
        m_Connection.InvokeHandler(MsgType.Error, new NetworkReader(writer), 0);
    }

    public void Disconnect()
    {
        m_AsyncConnect = ConnectState.Disconnected;
        ClientScene.HandleClientDisconnect(m_Connection);
        if (m_Connection != null)
        {
            m_Connection.Disconnect();
            m_Connection.hostId = -1;
            m_Connection.Dispose();
            m_Connection = null;
        }
    }

    public void Shutdown()
    {
        if (m_AsyncConnect == ConnectState.Connecting || m_AsyncConnect == ConnectState.Connected) Disconnect();
        s_Clients.Remove(this);
        if (s_Clients.Count == 0) s_IsActive = false;
    }

    public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
    {
        if (msgType <= MsgType.InternalHighest)
        {
            Debug.LogError("RegisterHandler: Cannot replace system message handler " + msgType);
            return;
        }
        m_MessageHandlers[msgType] = handler;
    }

    internal void RegisterHandlerSafe(short msgType, NetworkMessageDelegate handler) => m_MessageHandlers[msgType] = handler;

    public bool Send(short msgType, MessageBase msg) => SendByChannel(msgType, msg, Channels.DefaultReliable);

    public bool SendByChannel(short msgType, MessageBase msg, int channelId)
    {
        if (m_Connection == null || m_AsyncConnect != ConnectState.Connected)
        {
            Debug.LogError("NetworkClient SendByChannel when not connected to a server");
            return false;
        }
        return m_Connection.SendByChannel(msgType, msg, channelId);
    }
}

// The client's view: ready state, local players, spawned objects, prefabs and spawn handlers.
public class ClientScene
{
    private static bool s_IsReady;
    private static NetworkConnection s_ReadyConnection;
    private static readonly List<PlayerController> s_LocalPlayers = new List<PlayerController>();
    private static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
    private static readonly Dictionary<NetworkHash128, GameObject> s_Prefabs = new Dictionary<NetworkHash128, GameObject>();
    private static readonly Dictionary<NetworkHash128, SpawnDelegate> s_SpawnHandlers = new Dictionary<NetworkHash128, SpawnDelegate>();
    private static readonly Dictionary<NetworkHash128, UnSpawnDelegate> s_UnspawnHandlers = new Dictionary<NetworkHash128, UnSpawnDelegate>();

    public static bool ready => s_IsReady;
    public static NetworkConnection readyConnection => s_ReadyConnection;
    public static Dictionary<NetworkInstanceId, NetworkIdentity> objects => s_Objects;
    public static Dictionary<NetworkHash128, GameObject> prefabs => s_Prefabs;
    internal static Dictionary<NetworkHash128, SpawnDelegate> spawnHandlers => s_SpawnHandlers;

    internal static void ResetStatics()
    {
        s_IsReady = false;
        s_ReadyConnection = null;
        s_LocalPlayers.Clear();
        s_Objects.Clear();
        s_Prefabs.Clear();
        s_SpawnHandlers.Clear();
        s_UnspawnHandlers.Clear();
    }

    public static bool AddPlayer(short playerControllerId) => AddPlayer(null, playerControllerId);
    public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId) => AddPlayer(readyConn, playerControllerId, null);

    // Asks the server for a player; the extra message reaches NetworkManager.OnServerAddPlayer as its reader.
    public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId, MessageBase extraMessage)
    {
        if (playerControllerId < 0)
        {
            Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " is negative");
            return false;
        }
        if (playerControllerId > PlayerController.MaxPlayersPerClient)
        {
            Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " is too high, max is " + PlayerController.MaxPlayersPerClient);
            return false;
        }
        if (readyConn == null)
        {
            if (!s_IsReady)
            {
                Debug.LogError("Must call AddPlayer() with a connection the first time to become ready.");
                return false;
            }
        }
        else
        {
            s_IsReady = true;
            s_ReadyConnection = readyConn;
        }
        var existing = s_LocalPlayers.FirstOrDefault(p => p.playerControllerId == playerControllerId && p.IsValid);
        if (existing != null && existing.gameObject != null)
        {
            Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " already in use.");
            return false;
        }
        var msg = new AddPlayerMessage { playerControllerId = playerControllerId };
        if (extraMessage != null)
        {
            var writer = new NetworkWriter();
            extraMessage.Serialize(writer);
            msg.msgData = writer.ToArray();
            msg.msgSize = msg.msgData.Length;
        }
        s_ReadyConnection.Send(MsgType.AddPlayer, msg);
        return true;
    }

    public static bool Ready(NetworkConnection conn)
    {
        if (s_IsReady)
        {
            Debug.LogError("A connection has already been set as ready. There can only be one.");
            return false;
        }
        if (conn == null)
        {
            Debug.LogError("Ready() called with invalid connection object: conn=null");
            return false;
        }
        conn.Send(MsgType.Ready, new ReadyMessage());
        s_IsReady = true;
        s_ReadyConnection = conn;
        s_ReadyConnection.isReady = true;
        return true;
    }

    internal static void SetNotReady() => s_IsReady = false;

    // Gives a sceneId (see SceneIds) to every unspawned NetworkIdentity that has none.
    public static void PrepareToSpawnSceneObjects() => SceneIds.Assign();

    // Records the local player (on the Owner message) and tells its behaviours.
    internal static void SetLocalPlayer(NetworkIdentity uv, short playerControllerId)
    {
        var player = new PlayerController(uv.gameObject, playerControllerId);
        while (playerControllerId >= s_LocalPlayers.Count) s_LocalPlayers.Add(new PlayerController());
        s_LocalPlayers[playerControllerId] = player;
        if (s_ReadyConnection != null) s_ReadyConnection.SetPlayerController(player);
        uv.SetLocalPlayer(playerControllerId);
    }

    internal static void HandleClientDisconnect(NetworkConnection conn)
    {
        if (conn != null && s_ReadyConnection == conn && s_IsReady)
        {
            s_IsReady = false;
            s_ReadyConnection = null;
        }
    }

    public static GameObject FindLocalObject(NetworkInstanceId netId) => s_Objects.TryGetValue(netId, out var uv) && uv != null ? uv.gameObject : null;

    internal static void SetLocalObject(NetworkInstanceId netId, GameObject obj)
    {
        if (obj == null) s_Objects.Remove(netId);
        else s_Objects[netId] = obj.GetComponent<NetworkIdentity>();
    }

    public static void RegisterPrefab(GameObject prefab)
    {
        var uv = prefab == null ? null : prefab.GetComponent<NetworkIdentity>();
        if (uv == null)
        {
            Debug.LogError("Could not register '" + (prefab == null ? "null" : prefab.name) + "' since it contains no NetworkIdentity component");
            return;
        }
        s_Prefabs[uv.assetId] = prefab;
    }

    public static void RegisterSpawnHandler(NetworkHash128 assetId, SpawnDelegate spawnHandler, UnSpawnDelegate unspawnHandler)
    {
        if (spawnHandler == null || unspawnHandler == null)
        {
            Debug.LogError("RegisterSpawnHandler custom spawn function null for " + assetId);
            return;
        }
        s_SpawnHandlers[assetId] = spawnHandler;
        s_UnspawnHandlers[assetId] = unspawnHandler;
    }

    internal static bool InvokeUnSpawnHandler(NetworkHash128 assetId, GameObject obj)
    {
        if (!s_UnspawnHandlers.TryGetValue(assetId, out var handler) || handler == null) return false;
        handler(obj);
        return true;
    }

    // Destroys every spawned object (through its unspawn handler when it has one); scene objects are disabled.
    public static void DestroyAllClientObjects()
    {
        foreach (var uv in s_Objects.Values.ToArray())
        {
            if (uv == null || uv.gameObject == null) continue;
            if (InvokeUnSpawnHandler(uv.assetId, uv.gameObject)) continue;
            if (uv.sceneId.IsEmpty()) Object.Destroy(uv.gameObject);
            else
            {
                uv.MarkForReset();
                uv.gameObject.SetActive(false);
            }
        }
        s_Objects.Clear();
    }

    // An Rpc (or TargetRpc) from the server: packed cmdHash, netId, then the arguments.
    internal static void OnRPCMessage(NetworkMessage netMsg)
    {
        var cmdHash = (int)netMsg.reader.ReadPackedUInt32();
        var netId = netMsg.reader.ReadNetworkId();
        if (s_Objects.TryGetValue(netId, out var uv) && uv != null)
            uv.HandleRPC(cmdHash, netMsg.reader);
        else
            Debug.LogWarning("Could not find target object with netId:" + netId + " for RPC call " + NetworkBehaviour.GetCmdHashHandlerName(cmdHash));
    }
}
