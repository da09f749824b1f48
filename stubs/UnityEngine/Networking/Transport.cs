// Stand-in for Unity's UNET (UnityEngine.Networking): the transport layer (NetworkTransport, NetworkError, QosType, ConnectionConfig, HostTopology, the game's ModularTransport/DefaultNetworkTransport) and NetworkBackend, the internal seam where a real transport and the spawn protocol plug in.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Host;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong { Invalid = ulong.MaxValue }
    public enum NodeID : ushort { Invalid = 0 }
}

namespace UnityEngine.Networking
{
    public enum NetworkError
    {
        Ok = 0,
        WrongHost = 1,
        WrongConnection = 2,
        WrongChannel = 3,
        NoResources = 4,
        BadMessage = 5,
        Timeout = 6,
        MessageToLong = 7,
        WrongOperation = 8,
        VersionMismatch = 9,
        CRCMismatch = 10,
        DNSFailure = 11,
        UsageError = 12,
    }

    public enum QosType
    {
        Unreliable = 0,
        UnreliableFragmented = 1,
        UnreliableSequenced = 2,
        Reliable = 3,
        ReliableFragmented = 4,
        ReliableSequenced = 5,
        StateUpdate = 6,
        ReliableStateUpdate = 7,
        AllCostDelivery = 8,
        UnreliableFragmentedSequenced = 9,
        ReliableFragmentedSequenced = 10,
    }

    public class ConnectionConfig
    {
        private readonly List<QosType> m_Channels = new List<QosType>();

        public byte AddChannel(QosType value)
        {
            m_Channels.Add(value);
            return (byte)(m_Channels.Count - 1);
        }

        public QosType GetChannel(byte idx) { return m_Channels[idx]; }
        public int ChannelCount { get { return m_Channels.Count; } }
    }

    public class HostTopology
    {
        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            DefaultConfig = defaultConfig;
            MaxDefaultConnections = maxDefaultConnections;
        }

        public ConnectionConfig DefaultConfig { get; private set; }
        public int MaxDefaultConnections { get; private set; }
    }

    /// <summary>UNET's low-level API; only what the scripts call.</summary>
    public sealed class NetworkTransport
    {
        private NetworkTransport() { }

        /// <summary>The remote address and port of a connection, found by host and connection id.</summary>
        public static void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error)
        {
            network = NetworkID.Invalid;
            dstNode = NodeID.Invalid;
            var conn = NetworkBackend.FindConnection(hostId, connectionId);
            if (conn == null)
            {
                address = string.Empty;
                port = 0;
                error = (byte)NetworkError.WrongConnection;
                return;
            }
            address = conn.address;
            port = NetworkBackend.Current.RemotePort(conn);
            error = (byte)NetworkError.Ok;
        }
    }

    #region The game's transport selection (ModularTransport)

    public delegate void GetConnectionInfoDelegate(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error);

    /// <summary>A transport the game can select through ModularTransport.</summary>
    public interface INetworkTransport
    {
        void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error);
    }

    /// <summary>The standard (UNET) transport; the game passes NetworkTransport.GetConnectionInfo.</summary>
    public class DefaultNetworkTransport : INetworkTransport
    {
        private readonly GetConnectionInfoDelegate getConnectionInfo;

        public DefaultNetworkTransport(GetConnectionInfoDelegate getConnectionInfo)
        {
            this.getConnectionInfo = getConnectionInfo;
        }

        public void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error)
        {
            getConnectionInfo(hostId, connectionId, out address, out port, out network, out dstNode, out error);
        }
    }

    /// <summary>The game's choice of transport and connection limit (the client sets MaxConnections = 1).</summary>
    public static class ModularTransport
    {
        private static INetworkTransport s_Transport;

        public static INetworkTransport Transport
        {
            get { return s_Transport ?? (s_Transport = new DefaultNetworkTransport(NetworkTransport.GetConnectionInfo)); }
            set { s_Transport = value; }
        }

        /// <summary>Connection limit for the next host (0: unset, NetworkManager.maxConnections applies).</summary>
        public static int MaxConnections { get; set; }

        internal static void ResetStatics()
        {
            s_Transport = null;
            MaxConnections = 0;
        }
    }

    #endregion

    /// <summary>
    /// The seam where a transport and the object protocol plug in (not Unity API). The UNET stand-in keeps
    /// all state (connections, handlers, spawned objects, observers, ready, players) and frames messages;
    /// everything that must leave this process goes through NetworkBackend.Current. This base class moves
    /// nothing: Listen and Connect succeed but no peer ever connects, sends are dropped.
    ///
    /// A backend reports events back through: NetworkServer.TransportConnected(conn) (after
    /// conn.Initialize(address, NetworkServer.serverHostId, connectionId, null)),
    /// NetworkServer.TransportDisconnected(conn), NetworkClient.TransportConnected(),
    /// NetworkClient.TransportDisconnected(), NetworkClient.TransportError(error), and
    /// conn.TransportReceive(bytes, count, channelId) for received bytes (framed messages).
    ///
    /// Current is a TcpBackend (TcpTransport.cs: TCP sockets pumped in Engine.PreUpdate) whose object
    /// protocol is NetworkProtocolBackend (Protocol.cs); a test may set another one.
    /// </summary>
    internal class NetworkBackend
    {
        internal static NetworkBackend Current = new TcpBackend();

        // --- transport ---

        /// <summary>Start accepting clients (NetworkServer.Listen).</summary>
        public virtual bool Listen(string address, int port, int maxConnections) { return true; }

        /// <summary>Stop accepting and drop every server connection (NetworkServer.Shutdown).</summary>
        public virtual void StopListening() { }

        /// <summary>Start connecting (NetworkClient.Connect); report the outcome later with client.TransportConnected / TransportError.</summary>
        public virtual bool Connect(NetworkClient client, string address, int port) { return true; }

        /// <summary>Send framed message bytes (one or more messages) over a connection.</summary>
        public virtual bool Send(NetworkConnection conn, byte[] bytes, int numBytes, int channelId) { return true; }

        /// <summary>Close a connection (either side).</summary>
        public virtual void Disconnect(NetworkConnection conn) { }

        public virtual int RemotePort(NetworkConnection conn) { return 0; }

        /// <summary>The port actually bound by the last Listen (useful with port 0); -1 when unknown.</summary>
        public virtual int ListenPort { get { return -1; } }

        /// <summary>Engine.PreUpdate: accept, connect, read and deliver to the game (main thread).</summary>
        public virtual void Pump() { }

        /// <summary>Engine.PostLateUpdate: send the SyncVars and what is queued.</summary>
        public virtual void LateUpdate() { }

        // --- object protocol (UNET's spawn/destroy/owner/SyncVar messages) ---

        /// <summary>NetworkServer.Listen: register the server's protocol handlers (Command is registered already).</summary>
        public virtual void RegisterServerHandlers() { }

        /// <summary>NetworkClient.Connect: register the client's protocol handlers (Rpc is registered already).</summary>
        public virtual void RegisterClientHandlers(NetworkClient client) { }

        /// <summary>A connection starts observing a spawned object (UNET sends ObjectSpawn / ObjectSpawnScene).</summary>
        public virtual void ObserverAdded(NetworkIdentity uv, NetworkConnection conn) { }

        /// <summary>A connection stops observing an object that still exists (UNET sends ObjectHide).</summary>
        public virtual void ObserverRemoved(NetworkIdentity uv, NetworkConnection conn) { }

        /// <summary>The server unspawns an object; uv.observers still holds its observers (UNET sends ObjectDestroy).</summary>
        public virtual void Unspawned(NetworkIdentity uv) { }

        /// <summary>A connection became ready: called with done=false before the spawned objects are shown to it, done=true after (UNET sends SpawnFinished 0 / 1).</summary>
        public virtual void ClientReady(NetworkConnection conn, bool done) { }

        /// <summary>A player object was added for a connection (UNET sends Owner to that connection).</summary>
        public virtual void PlayerAdded(NetworkConnection conn, PlayerController player) { }

        /// <summary>Client authority over an object changed (UNET sends ClientAuthority).</summary>
        public virtual void AuthorityChanged(NetworkIdentity uv, NetworkConnection conn, bool authority) { }

        /// <summary>Engine.Reset: drop any transport state.</summary>
        public virtual void Reset() { }

        internal static NetworkConnection FindConnection(int hostId, int connectionId)
        {
            foreach (var conn in NetworkServer.connections)
                if (conn != null && conn.hostId == hostId && conn.connectionId == connectionId) return conn;
            foreach (var client in NetworkClient.allClients)
                if (client.connection != null && client.connection.hostId == hostId && client.connection.connectionId == connectionId) return client.connection;
            return null;
        }
    }

    /// <summary>Hooks the UNET stand-in into the host loop: pumps the transport before Update, sends SyncVars after LateUpdate, clears its static state on Engine.Reset, unspawns destroyed objects.</summary>
    internal static class NetworkingModule
    {
#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Initialize()
        {
            Engine.Resetting += ResetAll;
            Engine.Destroying += OnDestroying;
            Engine.PreUpdate += () => NetworkBackend.Current.Pump();
            Engine.PostLateUpdate += () => NetworkBackend.Current.LateUpdate();
        }

        private static void OnDestroying(GameObject go)
        {
            var uv = go.GetComponent<NetworkIdentity>();
            if (uv == null) return;
            NetworkIdentity spawned;
            if (NetworkServer.active && NetworkServer.objects.TryGetValue(uv.netId, out spawned) && spawned == uv)
                NetworkServer.DestroyObject(uv, false);
        }

        private static void ResetAll()
        {
            NetworkBackend.Current.Reset();
            NetworkManager.ResetStatics();
            NetworkServer.ResetStatics();
            NetworkClient.ResetStatics();
            ClientScene.ResetStatics();
            NetworkIdentity.ResetStatics();
            ModularTransport.ResetStatics();
        }
    }
}
