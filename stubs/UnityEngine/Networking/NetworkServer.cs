// Stand-in for Unity's UNET (UnityEngine.Networking): NetworkServer, the server's connections, handlers and spawned objects.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine.Host;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking;

// The server side: Listen makes it active; connections arrive from the transport (NetworkBackend);
// messages from them go to the handlers registered here. Spawned objects get a netId and are
// kept in objects; ready connections observe them.
public sealed class NetworkServer
{
    private static bool s_Active;
    private static int s_ServerHostId = -1;
    private static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
    private static readonly ReadOnlyCollection<NetworkConnection> s_ConnectionsReadOnly = new ReadOnlyCollection<NetworkConnection>(s_Connections);
    private static readonly Dictionary<short, NetworkMessageDelegate> s_Handlers = new Dictionary<short, NetworkMessageDelegate>();
    private static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();

    // The connection limit NetworkManager configures (ModularTransport.MaxConnections wins when set).
    internal static int s_MaxConnections = 4;

    private NetworkServer() { }

    public static bool active => s_Active;
    // No host mode (a client in the server's world).
    public static bool localClientActive => false;
    public static int serverHostId => s_ServerHostId;
    // Indexed by connectionId; free slots are null.
    public static ReadOnlyCollection<NetworkConnection> connections => s_ConnectionsReadOnly;
    public static Dictionary<NetworkInstanceId, NetworkIdentity> objects => s_Objects;

    public static bool Listen(int serverPort)
    {
        // UNET's Listen opens a host through NetworkTransport; this stub hands the port and the
        // connection limit to NetworkBackend.Current instead. ModularTransport.MaxConnections is
        // used only when it is above zero; otherwise s_MaxConnections applies.
        var max = ModularTransport.MaxConnections > 0 ? ModularTransport.MaxConnections : s_MaxConnections;
        if (!NetworkBackend.Current.Listen(serverPort, max))
        {
            Debug.LogError("StartServer listen failed.");
            return false;
        }
        s_ServerHostId = 0;
        s_Active = true;
        // Only Ready and RemovePlayer are handled here. UNET's server also registers its own
        // Command, transform and animation handlers; in this stub any further server handlers come
        // from the backend's RegisterServerHandlers.
        s_Handlers[MsgType.Ready] = OnClientReadyMessage;
        s_Handlers[MsgType.RemovePlayer] = OnRemovePlayerMessage;
        NetworkBackend.Current.RegisterServerHandlers();
        return true;
    }

    public static void Shutdown()
    {
        if (s_Active)
        {
            foreach (var conn in s_Connections.ToArray())
            {
                if (conn == null) continue;
                conn.Disconnect();
                conn.Dispose();
            }
            NetworkBackend.Current.StopListening();
        }
        Clear();
    }

    private static void Clear()
    {
        s_Connections.Clear();
        s_Handlers.Clear();
        s_Objects.Clear();
        s_ServerHostId = -1;
        s_Active = false;
    }

    internal static void ResetStatics()
    {
        Clear();
        s_MaxConnections = 4;
    }

    // A client connected: conn must be initialized (address, serverHostId, connectionId).
    internal static void TransportConnected(NetworkConnection conn)
    {
        while (s_Connections.Count <= conn.connectionId) s_Connections.Add(null);
        s_Connections[conn.connectionId] = conn;
        conn.SetHandlers(s_Handlers);
        conn.lastError = NetworkError.Ok;
        conn.InvokeHandlerNoData(MsgType.Connect);
    }

    // A client's connection closed (or failed with error).
    internal static void TransportDisconnected(NetworkConnection conn, NetworkError error = NetworkError.Ok)
    {
        conn.lastError = error;
        conn.isReady = false;
        conn.RemoveObservers();
        if (conn.connectionId >= 0 && conn.connectionId < s_Connections.Count && s_Connections[conn.connectionId] == conn)
            s_Connections[conn.connectionId] = null;
        conn.InvokeHandlerNoData(MsgType.Disconnect);
        conn.hostId = -1;
        conn.Dispose();
    }

    public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
    {
        if (msgType <= MsgType.InternalHighest)
        {
            Debug.LogError("RegisterHandler: Cannot replace system message handler " + msgType);
            return;
        }
        s_Handlers[msgType] = handler;
    }

    internal static void RegisterHandlerSafe(short msgType, NetworkMessageDelegate handler) => s_Handlers[msgType] = handler;

    private static void OnClientReadyMessage(NetworkMessage netMsg) => SetClientReady(netMsg.conn);

    private static void OnRemovePlayerMessage(NetworkMessage netMsg)
    {
        var msg = netMsg.ReadMessage<RemovePlayerMessage>();
        netMsg.conn.GetPlayerController(msg.playerControllerId, out var player);
        if (player == null)
        {
            Debug.LogError("Received remove player message but could not find the player ID: " + msg.playerControllerId);
            return;
        }
        netMsg.conn.RemovePlayerController(msg.playerControllerId);
        if (player.gameObject != null) Destroy(player.gameObject);
    }

    public static bool SendToAll(short msgType, MessageBase msg)
    {
        var result = true;
        foreach (var conn in s_Connections)
            if (conn != null) result &= conn.Send(msgType, msg);
        return result;
    }

    // To the ready observers of contextObj (every ready connection when contextObj is null).
    public static void SendWriterToReady(GameObject contextObj, NetworkWriter writer, int channelId)
    {
        IEnumerable<NetworkConnection> targets = s_Connections;
        if (contextObj != null)
        {
            var uv = contextObj.GetComponent<NetworkIdentity>();
            if (uv == null) return;
            targets = uv.observers;
        }
        foreach (var conn in targets.Where(c => c != null && c.isReady).ToList()) conn.SendBytes(writer.AsArray(), writer.Length, channelId);
    }

    public static void SetClientReady(NetworkConnection conn)
    {
        if (conn.isReady) return;
        conn.isReady = true;
        NetworkBackend.Current.ClientReady(conn, false);
        foreach (var uv in s_Objects.Values.Where(v => v != null).OrderBy(v => v.netId.Value).ToArray())
        {
            if (uv == null || uv.gameObject == null || !uv.gameObject.activeSelf) continue;
            if (uv.OnCheckObserver(conn)) uv.AddObserver(conn);
        }
        NetworkBackend.Current.ClientReady(conn, true);
    }

    public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
    {
        var uv = player == null ? null : player.GetComponent<NetworkIdentity>();
        if (uv == null)
        {
            Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player);
            return false;
        }
        if (playerControllerId < 0)
        {
            Debug.LogError("AddPlayer: playerControllerId of " + playerControllerId + " is negative");
            return false;
        }
        if (playerControllerId > PlayerController.MaxPlayersPerClient)
        {
            Debug.LogError("AddPlayer: playerControllerId of " + playerControllerId + " is too high. max is " + PlayerController.MaxPlayersPerClient);
            return false;
        }
        if (conn.GetPlayerController(playerControllerId, out var old) && old.gameObject != null)
        {
            Debug.LogError("AddPlayer: player object already exists for playerControllerId of " + playerControllerId);
            return false;
        }
        var controller = new PlayerController(player, playerControllerId);
        conn.SetPlayerController(controller);
        uv.SetConnectionToClient(conn, playerControllerId);
        SetClientReady(conn);
        if (uv.netId.IsEmpty()) Spawn(player);
        NetworkBackend.Current.PlayerAdded(conn, controller);
        if (uv.localPlayerAuthority) uv.SetClientOwner(conn);
        return true;
    }

    public static void DestroyPlayersForConnection(NetworkConnection conn)
    {
        if (conn.playerControllers.Count == 0) return;
        foreach (var netId in conn.clientOwnedObjects.ToArray())
        {
            var obj = FindLocalObject(netId);
            if (obj != null) Destroy(obj);
        }
        foreach (var player in conn.playerControllers)
        {
            if (!player.IsValid) continue;
            if (player.unetView != null) DestroyObject(player.unetView, true);
            player.gameObject = null;
        }
        conn.playerControllers.Clear();
    }

    public static GameObject FindLocalObject(NetworkInstanceId netId) => s_Objects.TryGetValue(netId, out var uv) && uv != null ? uv.gameObject : null;

    public static void Spawn(GameObject obj)
    {
        if (obj == null)
        {
            Debug.LogError("SpawnObject: the object is null");
            return;
        }
        if (obj.isAsset)
        {
            Debug.LogError("GameObject " + obj.name + " is a prefab, it can't be spawned. This will cause errors in builds.");
            return;
        }
        if (!s_Active)
        {
            Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
            return;
        }
        var uv = obj.GetComponent<NetworkIdentity>();
        if (uv == null)
        {
            Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj);
            return;
        }
        uv.ResetIfMarked();
        uv.OnStartServer(false);
        uv.RebuildObservers(true);
    }

    // Spawns the scene's networked objects (with a sceneId, see SceneIds) that are not spawned yet.
    public static bool SpawnObjects()
    {
        if (!s_Active) return true;
        // UNET's scene objects already carry scene ids from the built scene. Here SceneIds.Assign
        // gives ids to the unspawned objects first, so the sceneId filter below can find them.
        SceneIds.Assign();
        var sceneObjects = Engine.Live()
            .SelectMany(g => g.GetComponents<NetworkIdentity>())
            .Where(uv => !uv.sceneId.IsEmpty() && uv.netId.IsEmpty())
            .ToArray();
        foreach (var uv in sceneObjects) uv.gameObject.SetActive(true);
        foreach (var uv in sceneObjects) Spawn(uv.gameObject);
        return true;
    }

    // Unspawns the object on the clients and destroys it here.
    public static void Destroy(GameObject obj)
    {
        var uv = obj == null ? null : obj.GetComponent<NetworkIdentity>();
        if (uv != null) DestroyObject(uv, true);
    }

    internal static void DestroyObject(NetworkIdentity uv, bool destroyServerObject)
    {
        if (s_Objects.TryGetValue(uv.netId, out var registered) && registered == uv) s_Objects.Remove(uv.netId);
        if (uv.clientAuthorityOwner != null) uv.clientAuthorityOwner.RemoveOwnedObject(uv);
        NetworkBackend.Current.Unspawned(uv);
        uv.ClearObservers();
        if (NetworkClient.active && localClientActive)
        {
            uv.OnNetworkDestroy();
            ClientScene.SetLocalObject(uv.netId, null);
        }
        if (destroyServerObject) Object.Destroy(uv.gameObject);
        uv.MarkForReset();
    }

    internal static void SetLocalObjectOnServer(NetworkInstanceId netId, NetworkIdentity uv)
    {
        if (uv == null) s_Objects.Remove(netId);
        else s_Objects[netId] = uv;
    }
}
