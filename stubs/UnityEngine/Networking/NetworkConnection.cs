// Stand-in for Unity's UNET (UnityEngine.Networking): NetworkConnection and PlayerController.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking;

// One end of a link between a client and the server. Sending frames a message (size, type, payload)
// and hands the bytes to TransportSend; bytes from the transport come in through TransportReceive,
// which splits them into messages and calls the registered handlers.
public class NetworkConnection : IDisposable
{
    private readonly List<PlayerController> m_PlayerControllers = new List<PlayerController>();
    private readonly HashSet<NetworkInstanceId> m_ClientOwnedObjects = new HashSet<NetworkInstanceId>();
    internal readonly HashSet<NetworkIdentity> visList = new HashSet<NetworkIdentity>();
    private Dictionary<short, NetworkMessageDelegate> m_MessageHandlers = new Dictionary<short, NetworkMessageDelegate>();
    private readonly NetworkWriter m_Writer = new NetworkWriter();

    public int hostId = -1;
    public int connectionId = -1;
    public bool isReady;
    public string address;
    public float lastMessageTime;
    public bool logNetworkMessages;

    public List<PlayerController> playerControllers => m_PlayerControllers;
    public HashSet<NetworkInstanceId> clientOwnedObjects => m_ClientOwnedObjects;
    public bool isConnected => hostId != -1;
    public NetworkError lastError { get; internal set; }

    public NetworkConnection() { }

    /// <summary>
    /// This stub ignores hostTopology, whereas UNET uses it to set up a buffer for each configured
    /// channel.
    /// </summary>
    public virtual void Initialize(string networkAddress, int networkHostId, int networkConnectionId, HostTopology hostTopology)
    {
        address = networkAddress;
        hostId = networkHostId;
        connectionId = networkConnectionId;
    }

    public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
    /// <summary>
    /// This stub leaves this empty, whereas UNET's version also disposes the connection's channel
    /// buffers.
    /// </summary>
    protected virtual void Dispose(bool disposing) { }

    public void Disconnect()
    {
        address = "";
        isReady = false;
        ClientScene.HandleClientDisconnect(this);
        if (hostId == -1) return;
        NetworkBackend.Current.Disconnect(this);
        RemoveObservers();
    }

    internal void RemoveObservers()
    {
        foreach (var uv in new List<NetworkIdentity>(visList))
            if (uv != null) uv.RemoveObserverInternal(this);
        visList.Clear();
    }

    internal void SetHandlers(Dictionary<short, NetworkMessageDelegate> handlers) => m_MessageHandlers = handlers;

    public bool InvokeHandlerNoData(short msgType) => InvokeHandler(msgType, null, 0);

    public bool InvokeHandler(short msgType, NetworkReader reader, int channelId)
    {
        if (!m_MessageHandlers.TryGetValue(msgType, out var handler) || handler == null) return false;
        handler(new NetworkMessage { msgType = msgType, conn = this, reader = reader, channelId = channelId });
        return true;
    }

    public virtual bool Send(short msgType, MessageBase msg) => SendByChannel(msgType, msg, Channels.DefaultReliable);

    public virtual bool SendByChannel(short msgType, MessageBase msg, int channelId)
    {
        m_Writer.StartMessage(msgType);
        msg.Serialize(m_Writer);
        m_Writer.FinishMessage();
        return SendWriter(m_Writer, channelId);
    }

    public virtual bool SendWriter(NetworkWriter writer, int channelId) => SendBytes(writer.AsArray(), writer.Length, channelId);

    /// <summary>
    /// This stub does not check channelId against the configured channels, whereas UNET logs an
    /// error and refuses to send on a channel that is out of range.
    /// </summary>
    public virtual bool SendBytes(byte[] bytes, int numBytes, int channelId)
    {
        if (numBytes <= 0)
        {
            Debug.LogError("NetworkConnection:SendBytes cannot send zero bytes");
            return false;
        }
        if (numBytes > NetworkMessage.MaxMessageSize)
        {
            Debug.LogError("NetworkConnection:SendBytes cannot send packet larger than " + NetworkMessage.MaxMessageSize + " bytes");
            return false;
        }
        return TransportSend(bytes, numBytes, channelId, out _);
    }

    // Hands framed bytes to the transport (NetworkBackend.Current).
    public virtual bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
    {
        var copy = new byte[numBytes];
        Buffer.BlockCopy(bytes, 0, copy, 0, numBytes);
        var ok = NetworkBackend.Current.Send(this, copy, numBytes, channelId);
        error = (byte)(ok ? NetworkError.Ok : NetworkError.WrongConnection);
        return ok;
    }

    // Called by the transport with bytes that arrived: one or more framed messages.
    public virtual void TransportReceive(byte[] bytes, int numBytes, int channelId) => HandleBytes(bytes, numBytes, channelId);

    protected void HandleBytes(byte[] buffer, int receivedSize, int channelId)
    {
        var reader = new NetworkReader(buffer, 0, receivedSize);
        while (reader.Position < receivedSize)
        {
            if (receivedSize - reader.Position < 4)
            {
                Debug.LogError("NetworkConnection: truncated message header from " + this);
                return;
            }
            var size = reader.ReadUInt16();
            var msgType = reader.ReadInt16();
            if (reader.Position + size > receivedSize)
            {
                Debug.LogError("NetworkConnection: truncated message " + msgType + " from " + this);
                return;
            }
            var payload = new NetworkReader(reader.ReadBytes(size));
            if (logNetworkMessages) Debug.Log("ConnectionRecv con:" + connectionId + " bytes:" + size + " msgId:" + msgType);
            if (m_MessageHandlers.TryGetValue(msgType, out var handler) && handler != null)
            {
                lastMessageTime = Time.time;
                var msg = new NetworkMessage { msgType = msgType, reader = payload, conn = this, channelId = channelId };
                // As Unity: an exception thrown by a handler is logged; the next messages still arrive.
                try { handler(msg); }
                catch (Exception e) { UnityEngine.Host.Engine.LogException(e); }
            }
            else Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
        }
    }

    internal void SetPlayerController(PlayerController player)
    {
        while (player.playerControllerId >= m_PlayerControllers.Count)
            m_PlayerControllers.Add(new PlayerController());
        m_PlayerControllers[player.playerControllerId] = player;
    }

    internal void RemovePlayerController(short playerControllerId)
    {
        for (var i = 0; i < m_PlayerControllers.Count; i++)
        {
            if (m_PlayerControllers[i].playerControllerId == playerControllerId && m_PlayerControllers[i].IsValid)
            {
                m_PlayerControllers[i] = new PlayerController();
                return;
            }
        }
    }

    internal bool GetPlayerController(short playerControllerId, out PlayerController playerController)
    {
        playerController = m_PlayerControllers.Find(p => p.IsValid && p.playerControllerId == playerControllerId);
        return playerController != null;
    }

    internal void AddOwnedObject(NetworkIdentity obj) => m_ClientOwnedObjects.Add(obj.netId);
    internal void RemoveOwnedObject(NetworkIdentity obj) => m_ClientOwnedObjects.Remove(obj.netId);

    public override string ToString() => string.Format("hostId: {0} connectionId: {1} isReady: {2}", hostId, connectionId, isReady);
}

// A player object owned by a connection (one per playerControllerId).
public class PlayerController
{
    public const int MaxPlayersPerClient = 32;

    public short playerControllerId = -1;
    public NetworkIdentity unetView;
    public GameObject gameObject;

    public PlayerController() { }

    internal PlayerController(GameObject go, short playerControllerId)
    {
        gameObject = go;
        unetView = go.GetComponent<NetworkIdentity>();
        this.playerControllerId = playerControllerId;
    }

    public bool IsValid => playerControllerId != -1;

    public override string ToString() => string.Format("ID={0} NetworkIdentity NetID={1} Player={2}", playerControllerId,
        unetView != null ? unetView.netId.ToString() : "null", gameObject != null ? gameObject.name : "null");
}
