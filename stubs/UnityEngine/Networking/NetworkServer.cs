// Stand-in for Unity's UNET (UnityEngine.Networking): NetworkServer, the server's connections, handlers and spawned objects.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine.Host;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    /// <summary>
    /// The server side: Listen makes it active; connections arrive from the transport (NetworkBackend);
    /// messages from them go to the handlers registered here. Spawned objects get a netId and are
    /// kept in objects; ready connections observe them.
    /// </summary>
    public sealed class NetworkServer
    {
        private static bool s_Active;
        private static bool s_LocalClientActive;
        private static int s_ServerHostId = -1;
        private static int s_ServerPort = -1;
        private static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
        private static readonly ReadOnlyCollection<NetworkConnection> s_ConnectionsReadOnly = new ReadOnlyCollection<NetworkConnection>(s_Connections);
        private static readonly Dictionary<short, NetworkMessageDelegate> s_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        private static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();

        /// <summary>The connection limit NetworkManager configures (ModularTransport.MaxConnections wins when set).</summary>
        internal static int s_MaxConnections = 4;

        private NetworkServer() { }

        public static bool active { get { return s_Active; } }
        public static bool localClientActive { get { return s_LocalClientActive; } }
        public static bool dontListen { get; set; }
        public static bool useWebSockets { get; set; }
        /// <summary>The port listened on; after Listen(0), the port actually bound.</summary>
        public static int listenPort { get { return s_ServerPort; } }
        public static int serverHostId { get { return s_ServerHostId; } }
        public static float maxDelay { get; set; } = 0.1f;

        /// <summary>Indexed by connectionId; free slots are null.</summary>
        public static ReadOnlyCollection<NetworkConnection> connections { get { return s_ConnectionsReadOnly; } }
        public static Dictionary<short, NetworkMessageDelegate> handlers { get { return s_Handlers; } }
        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects { get { return s_Objects; } }

        #region Listen and shutdown

        public static bool Listen(int serverPort) { return InternalListen(null, serverPort); }
        public static bool Listen(string ipAddress, int serverPort) { return InternalListen(ipAddress, serverPort); }

        private static bool InternalListen(string ipAddress, int serverPort)
        {
            s_ServerPort = serverPort;
            if (!dontListen)
            {
                var max = ModularTransport.MaxConnections > 0 ? ModularTransport.MaxConnections : s_MaxConnections;
                if (!NetworkBackend.Current.Listen(ipAddress, serverPort, max))
                {
                    Debug.LogError("StartServer listen failed.");
                    return false;
                }
                // Port 0 binds a free port: listenPort tells which.
                var bound = NetworkBackend.Current.ListenPort;
                if (bound > 0) s_ServerPort = bound;
                s_ServerHostId = 0;
            }
            s_Active = true;
            RegisterMessageHandlers();
            return true;
        }

        private static void RegisterMessageHandlers()
        {
            s_Handlers[MsgType.Ready] = OnClientReadyMessage;
            s_Handlers[MsgType.Command] = OnCommandMessage;
            s_Handlers[MsgType.RemovePlayer] = OnRemovePlayerMessage;
            NetworkBackend.Current.RegisterServerHandlers();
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
                if (!dontListen) NetworkBackend.Current.StopListening();
            }
            s_Connections.Clear();
            s_Handlers.Clear();
            s_Objects.Clear();
            s_ServerHostId = -1;
            s_ServerPort = -1;
            s_Active = false;
            s_LocalClientActive = false;
        }

        internal static void ResetStatics()
        {
            s_Connections.Clear();
            s_Handlers.Clear();
            s_Objects.Clear();
            s_ServerHostId = -1;
            s_ServerPort = -1;
            s_Active = false;
            s_LocalClientActive = false;
            s_MaxConnections = 4;
            dontListen = false;
            useWebSockets = false;
        }

        #endregion

        #region Transport events (called by NetworkBackend)

        /// <summary>A client connected: conn must be initialized (address, serverHostId, connectionId).</summary>
        internal static void TransportConnected(NetworkConnection conn)
        {
            while (s_Connections.Count <= conn.connectionId) s_Connections.Add(null);
            s_Connections[conn.connectionId] = conn;
            conn.SetHandlers(s_Handlers);
            conn.lastError = NetworkError.Ok;
            conn.InvokeHandlerNoData(MsgType.Connect);
        }

        /// <summary>A client's connection closed (or failed with error).</summary>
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

        #endregion

        #region Handlers

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            if (msgType <= MsgType.InternalHighest)
            {
                Debug.LogError("RegisterHandler: Cannot replace system message handler " + msgType);
                return;
            }
            s_Handlers[msgType] = handler;
        }

        public static void UnregisterHandler(short msgType) { s_Handlers.Remove(msgType); }
        public static void ClearHandlers() { s_Handlers.Clear(); }

        internal static void RegisterHandlerSafe(short msgType, NetworkMessageDelegate handler) { s_Handlers[msgType] = handler; }

        private static void OnClientReadyMessage(NetworkMessage netMsg) { SetClientReady(netMsg.conn); }

        private static void OnRemovePlayerMessage(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<RemovePlayerMessage>();
            PlayerController player;
            netMsg.conn.GetPlayerController(msg.playerControllerId, out player);
            if (player == null)
            {
                Debug.LogError("Received remove player message but could not find the player ID: " + msg.playerControllerId);
                return;
            }
            netMsg.conn.RemovePlayerController(msg.playerControllerId);
            if (player.gameObject != null) Destroy(player.gameObject);
        }

        /// <summary>A Command from a client: packed cmdHash, netId, then the arguments.</summary>
        private static void OnCommandMessage(NetworkMessage netMsg)
        {
            var cmdHash = (int)netMsg.reader.ReadPackedUInt32();
            var netId = netMsg.reader.ReadNetworkId();
            NetworkIdentity uv;
            if (!s_Objects.TryGetValue(netId, out uv) || uv == null)
            {
                Debug.LogWarning("Instance not found when handling Command message [netId=" + netId + "]");
                return;
            }
            var owner = netMsg.conn.playerControllers.Any(p => p.gameObject != null && p.gameObject == uv.gameObject);
            if (!owner && uv.clientAuthorityOwner != netMsg.conn)
            {
                Debug.LogWarning("Command for object without authority [netId=" + netId + "]");
                return;
            }
            uv.HandleCommand(cmdHash, netMsg.reader);
        }

        #endregion

        #region Sending

        public static bool SendToAll(short msgType, MessageBase msg)
        {
            var result = true;
            foreach (var conn in s_Connections)
                if (conn != null) result &= conn.Send(msgType, msg);
            return result;
        }

        public static bool SendByChannelToAll(short msgType, MessageBase msg, int channelId)
        {
            var result = true;
            foreach (var conn in s_Connections)
                if (conn != null) result &= conn.SendByChannel(msgType, msg, channelId);
            return result;
        }

        public static bool SendToClient(int connectionId, short msgType, MessageBase msg)
        {
            if (connectionId >= 0 && connectionId < s_Connections.Count && s_Connections[connectionId] != null)
                return s_Connections[connectionId].Send(msgType, msg);
            Debug.LogError("Failed to send message to connection ID '" + connectionId + ", not found in connection list");
            return false;
        }

        /// <summary>To the ready observers of contextObj (every ready connection when contextObj is null).</summary>
        public static bool SendToReady(GameObject contextObj, short msgType, MessageBase msg)
        {
            var result = true;
            foreach (var conn in ReadyTargets(contextObj)) result &= conn.Send(msgType, msg);
            return result;
        }

        public static void SendWriterToReady(GameObject contextObj, NetworkWriter writer, int channelId)
        {
            SendBytesToReady(contextObj, writer.AsArray(), writer.Length, channelId);
        }

        public static void SendBytesToReady(GameObject contextObj, byte[] buffer, int numBytes, int channelId)
        {
            foreach (var conn in ReadyTargets(contextObj)) conn.SendBytes(buffer, numBytes, channelId);
        }

        private static List<NetworkConnection> ReadyTargets(GameObject contextObj)
        {
            if (contextObj == null) return s_Connections.Where(c => c != null && c.isReady).ToList();
            var uv = contextObj.GetComponent<NetworkIdentity>();
            if (uv == null) return new List<NetworkConnection>();
            return uv.observers.Where(c => c != null && c.isReady).ToList();
        }

        #endregion

        #region Ready and players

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

        public static void SetClientNotReady(NetworkConnection conn)
        {
            if (!conn.isReady) return;
            conn.isReady = false;
            conn.RemoveObservers();
            conn.Send(MsgType.NotReady, new NotReadyMessage());
        }

        public static void SetAllClientsNotReady()
        {
            foreach (var conn in s_Connections.ToArray())
                if (conn != null) SetClientNotReady(conn);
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
            PlayerController old;
            if (conn.GetPlayerController(playerControllerId, out old) && old.gameObject != null)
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

        #endregion

        #region Spawning

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            NetworkIdentity uv;
            if (s_Objects.TryGetValue(netId, out uv) && uv != null) return uv.gameObject;
            return null;
        }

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

        public static void Spawn(GameObject obj, NetworkHash128 assetId)
        {
            if (obj == null) return;
            var uv = obj.GetComponent<NetworkIdentity>();
            if (uv != null) uv.SetDynamicAssetId(assetId);
            Spawn(obj);
        }

        /// <summary>Spawns the scene's networked objects (those with a sceneId) that are not spawned yet; unspawned NetworkIdentities without a sceneId get one first (see SceneIds).</summary>
        public static bool SpawnObjects()
        {
            if (!s_Active) return true;
            SceneIds.Assign();
            var sceneObjects = Engine.Live()
                .SelectMany(g => g.GetComponents<NetworkIdentity>())
                .Where(uv => !uv.sceneId.IsEmpty() && uv.netId.IsEmpty())
                .ToArray();
            foreach (var uv in sceneObjects) uv.gameObject.SetActive(true);
            foreach (var uv in sceneObjects) Spawn(uv.gameObject);
            return true;
        }

        /// <summary>Unspawns the object on the clients and destroys it here.</summary>
        public static void Destroy(GameObject obj)
        {
            if (obj == null) return;
            var uv = obj.GetComponent<NetworkIdentity>();
            if (uv == null) return;
            DestroyObject(uv, true);
        }

        /// <summary>Unspawns the object on the clients, keeping it here.</summary>
        public static void UnSpawn(GameObject obj)
        {
            if (obj == null) return;
            var uv = obj.GetComponent<NetworkIdentity>();
            if (uv == null) return;
            DestroyObject(uv, false);
        }

        internal static void DestroyObject(NetworkIdentity uv, bool destroyServerObject)
        {
            NetworkIdentity registered;
            if (s_Objects.TryGetValue(uv.netId, out registered) && registered == uv) s_Objects.Remove(uv.netId);
            if (uv.clientAuthorityOwner != null) uv.clientAuthorityOwner.RemoveOwnedObject(uv);
            NetworkBackend.Current.Unspawned(uv);
            uv.ClearObservers();
            if (NetworkClient.active && s_LocalClientActive)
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

        #endregion
    }
}
