// Stand-in for Unity's UNET (UnityEngine.Networking): the transport layer (NetworkTransport, NetworkError, HostTopology, the game's ModularTransport/DefaultNetworkTransport) and NetworkBackend, the internal seam where a real transport and the spawn protocol plug in.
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
    public enum NetworkError { Ok = 0, WrongConnection = 2, BadMessage = 5, Timeout = 6, DNSFailure = 11 }

    public class HostTopology { }

    // UNET's low-level API; only what the scripts call.
    public sealed class NetworkTransport
    {
        private NetworkTransport() { }

        // The remote address and port of a connection, found by host and connection id.
        public static void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error)
        {
            network = NetworkID.Invalid;
            dstNode = NodeID.Invalid;
            var conn = NetworkBackend.FindConnection(hostId, connectionId);
            address = conn == null ? string.Empty : conn.address;
            port = conn == null ? 0 : NetworkBackend.Current.RemotePort(conn);
            error = (byte)(conn == null ? NetworkError.WrongConnection : NetworkError.Ok);
        }
    }

    public delegate void GetConnectionInfoDelegate(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error);

    // A transport the game can select through ModularTransport.
    public interface INetworkTransport { }

    // The standard (UNET) transport; the game passes NetworkTransport.GetConnectionInfo.
    public class DefaultNetworkTransport : INetworkTransport
    {
        private readonly GetConnectionInfoDelegate getConnectionInfo;
        public DefaultNetworkTransport(GetConnectionInfoDelegate getConnectionInfo) => this.getConnectionInfo = getConnectionInfo;
    }

    // The game's choice of transport and connection limit (the client sets MaxConnections = 1).
    public static class ModularTransport
    {
        public static INetworkTransport Transport { get; set; }

        // Connection limit for the next host (0: unset, NetworkManager.maxConnections applies).
        public static int MaxConnections { get; set; }

        internal static void ResetStatics()
        {
            Transport = null;
            MaxConnections = 0;
        }
    }

    // The seam where a transport and the object protocol plug in (not Unity API): everything that must
    // leave this process goes through NetworkBackend.Current, a TcpBackend (TcpTransport.cs) whose object
    // protocol is NetworkProtocolBackend (Protocol.cs). A backend reports back through
    // NetworkServer.TransportConnected/TransportDisconnected, NetworkClient.TransportConnected/
    // TransportDisconnected/TransportError and conn.TransportReceive (framed messages).
    internal class NetworkBackend
    {
        internal static NetworkBackend Current = new TcpBackend();

        // Transport: Listen, StopListening (NetworkServer.Shutdown), Connect (report the outcome later),
        // Send framed message bytes, Disconnect (either side); Pump in Engine.PreUpdate (accept, connect,
        // read, deliver), LateUpdate in Engine.PostLateUpdate (SyncVars, queued sends).
        public virtual bool Listen(int port, int maxConnections) => true;
        public virtual void StopListening() { }
        public virtual bool Connect(NetworkClient client, string address, int port) => true;
        public virtual bool Send(NetworkConnection conn, byte[] bytes, int numBytes, int channelId) => true;
        public virtual void Disconnect(NetworkConnection conn) { }
        public virtual int RemotePort(NetworkConnection conn) => 0;
        public virtual void Pump() { }
        public virtual void LateUpdate() { }

        // Object protocol: handlers (Command/Rpc are registered already); a connection starts / stops
        // observing an object (ObjectSpawn[Scene] / ObjectHide); the server unspawns it (ObjectDestroy,
        // uv.observers still set); a connection gets ready (SpawnFinished 0 before the objects are shown,
        // 1 after); a player is added (Owner).
        public virtual void RegisterServerHandlers() { }
        public virtual void RegisterClientHandlers(NetworkClient client) { }
        public virtual void ObserverAdded(NetworkIdentity uv, NetworkConnection conn) { }
        public virtual void ObserverRemoved(NetworkIdentity uv, NetworkConnection conn) { }
        public virtual void Unspawned(NetworkIdentity uv) { }
        public virtual void ClientReady(NetworkConnection conn, bool done) { }
        public virtual void PlayerAdded(NetworkConnection conn, PlayerController player) { }

        // Engine.Reset: drop any transport state.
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

    // Hooks the UNET stand-in into the host loop: pumps the transport before Update, sends SyncVars after LateUpdate, clears its static state on Engine.Reset, unspawns destroyed objects.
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
            if (uv != null && NetworkServer.active && NetworkServer.objects.TryGetValue(uv.netId, out var spawned) && spawned == uv)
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
