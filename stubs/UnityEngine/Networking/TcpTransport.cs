// Stand-in for Unity's UNET low-level transport (NetworkTransport hosts, connections and their events): TCP sockets, pumped on the main thread at the start of each frame.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine.Host;

namespace UnityEngine.Networking;

// The default NetworkBackend: UNET over TCP. Every socket is non-blocking and serviced by Pump
// (Engine.PreUpdate): accept, connect completion, reads, and the delivery of everything to the game,
// all on the main thread (no thread pool; only a host name other than localhost is resolved in the
// background); sends are queued and written together without blocking, at the end of Pump and after LateUpdate.
// Several worlds (AssemblyLoadContexts) can run in one thread, frames interleaved.
//
// Framing: [int32 little-endian length][body]; body = [kind] ...; kind 0 data: [channel][UNET
// message bytes]; kind 1 hello: the server accepted the connection (the client reports Connect only
// then); kind 2 refused: the server is full (maxConnections), the connection is closed at once.
// Errors as UNET reports them: a connection that cannot be made (refused, full, timed out) ends in
// the client's Disconnect with lastError Timeout; a name that does not resolve gives the client's
// Error with DNSFailure; a connection closed by the peer gives Disconnect with Ok (Timeout when it
// broke).
internal class TcpBackend : NetworkProtocolBackend
{
    private const byte KindData = 0;
    private const byte KindHello = 1;
    private const byte KindRefused = 2;
    private const int MaxFrame = 1 << 20;
    private const double ConnectTimeoutSeconds = 10.0;

    private enum State { Connecting, AwaitHello, Open, Closed }

    private sealed class Peer
    {
        public bool serverSide;
        public State state;
        public Socket socket;
        public NetworkConnection conn;
        public NetworkClient client;
        public Task<IPAddress[]> dnsTask;
        public int targetPort;
        public string failure;
        public double connectStarted;
        public IPEndPoint remote;
        public byte[] input = new byte[8192];
        public int inputCount;
        public byte[] output = new byte[8192];
        public int outputStart;
        public int outputCount;
        public bool broken;
    }

    private static readonly Stopwatch s_Clock = Stopwatch.StartNew();

    private TcpListener m_Listener;
    private int m_MaxConnections;
    private readonly List<Peer> m_Peers = new List<Peer>();
    private readonly Dictionary<NetworkConnection, Peer> m_ByConn = new Dictionary<NetworkConnection, Peer>(ReferenceEqualityComparer.Instance);
    private readonly List<Peer> m_LocalDisconnects = new List<Peer>();
    private int m_Generation;

    // On every address.
    public override bool Listen(int port, int maxConnections)
    {
        CloseListener();
        m_MaxConnections = maxConnections;
        try
        {
            var listener = new TcpListener(IPAddress.Any, port);
            listener.Start(64);
            m_Listener = listener;
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("Listen on " + IPAddress.Any + ":" + port + " failed: " + e.Message);
            return false;
        }
    }

    public override void StopListening()
    {
        CloseListener();
        foreach (var peer in m_Peers.Where(p => p.serverSide).ToArray()) Close(peer, false);
        m_LocalDisconnects.Clear();
    }

    private void CloseListener()
    {
        try { m_Listener?.Stop(); } catch (Exception) { }
        m_Listener = null;
    }

    private void AcceptPending()
    {
        while (m_Listener != null)
        {
            Socket socket;
            try
            {
                if (!m_Listener.Pending()) return;
                socket = m_Listener.AcceptSocket();
            }
            catch (Exception e)
            {
                Debug.LogWarning("Accept failed: " + e.Message);
                return;
            }
            socket.Blocking = false;
            socket.NoDelay = true;
            var peer = new Peer { serverSide = true, state = State.Open, socket = socket, remote = socket.RemoteEndPoint as IPEndPoint };
            if (!NetworkServer.active || NetworkServer.connections.Count(c => c != null) >= m_MaxConnections)
            {
                Debug.LogWarning("Connection from " + peer.remote + " refused: the server is full (maxConnections " + m_MaxConnections + ")");
                Queue(peer, new[] { KindRefused }, 0, 1, null);
                Flush(peer);
                CloseSocket(peer);
                continue;
            }
            var id = 1;
            while (id < NetworkServer.connections.Count && NetworkServer.connections[id] != null) id++;
            var conn = new NetworkConnection();
            var address = peer.remote == null ? "" : (peer.remote.Address.IsIPv4MappedToIPv6 ? peer.remote.Address.MapToIPv4() : peer.remote.Address).ToString();
            conn.Initialize(address, NetworkServer.serverHostId, id, null);
            peer.conn = conn;
            m_Peers.Add(peer);
            m_ByConn[conn] = peer;
            Queue(peer, new[] { KindHello }, 0, 1, null);
            Flush(peer);
            Safe(() => NetworkServer.TransportConnected(conn));
        }
    }

    public override bool Connect(NetworkClient client, string address, int port)
    {
        // A client connects once at a time: drop its previous connection, if any.
        foreach (var old in m_Peers.Where(p => p.client == client).ToArray()) Close(old, false);
        var peer = new Peer
        {
            serverSide = false,
            state = State.Connecting,
            client = client,
            conn = client.connection,
            connectStarted = s_Clock.Elapsed.TotalSeconds,
            targetPort = port,
        };
        m_Peers.Add(peer);
        if (peer.conn != null) m_ByConn[peer.conn] = peer;
        if (string.IsNullOrEmpty(address) || string.Equals(address, "localhost", StringComparison.OrdinalIgnoreCase)) StartConnect(peer, IPAddress.Loopback);
        else if (IPAddress.TryParse(address, out var ip)) StartConnect(peer, ip);
        else
        {
            // Only a host name goes through the resolver (a background task, polled by Pump).
            peer.dnsTask = Dns.GetHostAddressesAsync(address);
            peer.dnsTask.ContinueWith(t => { if (t.Exception != null) t.Exception.Handle(_ => true); }, TaskScheduler.Default);
        }
        return true;
    }

    // Starts a non-blocking connect on the main thread; Pump sees when it is done (no thread pool involved).
    private static void StartConnect(Peer peer, IPAddress ip)
    {
        try
        {
            var endpoint = new IPEndPoint(ip, peer.targetPort);
            var socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { Blocking = false, NoDelay = true };
            peer.socket = socket;
            socket.Connect(endpoint);
            peer.state = State.AwaitHello;
            peer.remote = endpoint;
        }
        // WouldBlock etc.: connecting, Pump polls the socket.
        catch (SocketException e) when (e.SocketErrorCode == SocketError.WouldBlock || e.SocketErrorCode == SocketError.InProgress || e.SocketErrorCode == SocketError.AlreadyInProgress) { }
        catch (Exception e) { peer.failure = e.Message; }
    }

    // The client side could not connect: UNET reports Error only for a name that does not resolve, else Disconnect with Timeout.
    private void ConnectFailed(Peer peer, NetworkError error, string why)
    {
        Close(peer, false);
        var client = peer.client;
        if (client == null || client.connection != peer.conn) return;
        Debug.Log("Connect to " + client.serverIp + ":" + client.serverPort + " failed: " + why);
        if (error == NetworkError.DNSFailure) Safe(() => client.TransportError(error));
        else Safe(() => client.TransportDisconnected(error));
    }

    private void PollConnect(Peer peer)
    {
        if (peer.dnsTask != null)
        {
            var task = peer.dnsTask;
            if (!task.IsCompleted)
            {
                if (s_Clock.Elapsed.TotalSeconds - peer.connectStarted > ConnectTimeoutSeconds)
                    ConnectFailed(peer, NetworkError.DNSFailure, "the name did not resolve in time");
                return;
            }
            peer.dnsTask = null;
            var addresses = task.Status == TaskStatus.RanToCompletion ? task.Result : new IPAddress[0];
            var ip = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.FirstOrDefault();
            if (ip == null)
            {
                var e = task.Exception == null ? null : task.Exception.GetBaseException();
                ConnectFailed(peer, NetworkError.DNSFailure, e == null ? "no address" : e.Message);
                return;
            }
            StartConnect(peer, ip);
        }
        if (peer.failure != null)
        {
            ConnectFailed(peer, NetworkError.Timeout, peer.failure);
            return;
        }
        if (peer.state != State.Connecting || peer.socket == null) return;
        bool done;
        try { done = peer.socket.Poll(0, SelectMode.SelectWrite) || peer.socket.Poll(0, SelectMode.SelectError); }
        catch (Exception e) { ConnectFailed(peer, NetworkError.Timeout, e.Message); return; }
        if (!done)
        {
            if (s_Clock.Elapsed.TotalSeconds - peer.connectStarted > ConnectTimeoutSeconds) ConnectFailed(peer, NetworkError.Timeout, "timed out");
            return;
        }
        var error = (SocketError)(int)peer.socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error);
        if (error != SocketError.Success)
        {
            ConnectFailed(peer, NetworkError.Timeout, error.ToString());
            return;
        }
        try { peer.remote = peer.socket.RemoteEndPoint as IPEndPoint; } catch (Exception) { }
        peer.state = State.AwaitHello;
    }

    public override bool Send(NetworkConnection conn, byte[] bytes, int numBytes, int channelId)
    {
        // Every channel goes over the one TCP stream, so all messages arrive reliably and in order
        // whatever channelId says. UNET follows each channel's QoS, so its unreliable channels may
        // drop or reorder messages.
        if (conn == null || !m_ByConn.TryGetValue(conn, out var peer) || peer.state == State.Closed) return false;
        // Written with the rest of the frame's messages (end of Pump, after LateUpdate), as UNET does.
        Queue(peer, new[] { KindData, (byte)channelId }, 0, 2, bytes, numBytes);
        return true;
    }

    public override void Disconnect(NetworkConnection conn)
    {
        if (conn == null || !m_ByConn.TryGetValue(conn, out var peer)) return;
        Close(peer, true);
        // UNET reports a connection that a side closed itself as a Disconnect event on that side too.
        m_LocalDisconnects.Add(peer);
    }

    public override int RemotePort(NetworkConnection conn) =>
        conn == null || !m_ByConn.TryGetValue(conn, out var peer) || peer.remote == null ? 0 : peer.remote.Port;

    private static void Queue(Peer peer, byte[] header, int offset, int headerCount, byte[] payload, int payloadCount = 0)
    {
        var body = headerCount + payloadCount;
        var need = peer.outputStart + peer.outputCount + 4 + body;
        if (need > peer.output.Length)
        {
            if (peer.outputStart > 0)
            {
                Buffer.BlockCopy(peer.output, peer.outputStart, peer.output, 0, peer.outputCount);
                peer.outputStart = 0;
                need = peer.outputCount + 4 + body;
            }
            if (need > peer.output.Length)
            {
                var size = peer.output.Length;
                while (size < need) size *= 2;
                Array.Resize(ref peer.output, size);
            }
        }
        var pos = peer.outputStart + peer.outputCount;
        peer.output[pos++] = (byte)body;
        peer.output[pos++] = (byte)(body >> 8);
        peer.output[pos++] = (byte)(body >> 16);
        peer.output[pos++] = (byte)(body >> 24);
        Buffer.BlockCopy(header, offset, peer.output, pos, headerCount);
        pos += headerCount;
        if (payloadCount > 0) Buffer.BlockCopy(payload, 0, peer.output, pos, payloadCount);
        peer.outputCount += 4 + body;
    }

    private static void Flush(Peer peer)
    {
        if (peer.socket == null || peer.broken) return;
        while (peer.outputCount > 0)
        {
            SocketError error;
            int sent;
            try { sent = peer.socket.Send(peer.output, peer.outputStart, peer.outputCount, SocketFlags.None, out error); }
            catch (ObjectDisposedException) { peer.broken = true; return; }
            if (error == SocketError.WouldBlock || error == SocketError.IOPending || error == SocketError.NoBufferSpaceAvailable) return;
            if (error != SocketError.Success) { peer.broken = true; return; }
            peer.outputStart += sent;
            peer.outputCount -= sent;
        }
        peer.outputStart = 0;
    }

    private void CloseSocket(Peer peer)
    {
        peer.state = State.Closed;
        peer.dnsTask = null;
        var socket = peer.socket;
        peer.socket = null;
        if (socket == null) return;
        try
        {
            // Read what is left so that closing sends FIN, not RST.
            var scratch = new byte[4096];
            for (var i = 0; i < 64 && socket.Available > 0; i++)
                if (socket.Receive(scratch, 0, scratch.Length, SocketFlags.None, out _) <= 0) break;
            socket.Shutdown(SocketShutdown.Both);
        }
        catch (Exception) { }
        try { socket.Close(); } catch (Exception) { }
    }

    // Closes a peer without reporting anything (flushing what is queued when asked).
    private void Close(Peer peer, bool flush)
    {
        if (flush && peer.state == State.Open) Flush(peer);
        CloseSocket(peer);
        m_Peers.Remove(peer);
        if (peer.conn != null && m_ByConn.TryGetValue(peer.conn, out var mapped) && mapped == peer) m_ByConn.Remove(peer.conn);
    }

    // Runs a callback into the game; an exception is logged (as Unity does) and the pump goes on.
    private static void Safe(Action callback)
    {
        try { callback(); }
        catch (Exception e) { Engine.LogException(e); }
    }

    // Engine.PreUpdate: accept, complete connects, read, and deliver to the game.
    public override void Pump()
    {
        var generation = m_Generation;
        ReportLocalDisconnects();
        AcceptPending();
        foreach (var peer in m_Peers.ToArray())
        {
            if (generation != m_Generation) return;
            if (peer.state == State.Closed || !m_Peers.Contains(peer)) continue;
            if (peer.state == State.Connecting)
            {
                PollConnect(peer);
                if (peer.state != State.AwaitHello) continue;
            }
            if (peer.state == State.AwaitHello && s_Clock.Elapsed.TotalSeconds - peer.connectStarted > ConnectTimeoutSeconds)
            {
                ConnectFailed(peer, NetworkError.Timeout, "no answer from the server");
                continue;
            }
            Service(peer, generation);
        }
        if (generation != m_Generation) return;
        FlushAll();
    }

    private void ReportLocalDisconnects()
    {
        if (m_LocalDisconnects.Count == 0) return;
        var list = m_LocalDisconnects.ToArray();
        m_LocalDisconnects.Clear();
        foreach (var peer in list)
        {
            var conn = peer.conn;
            // A client's own: unless it was stopped meanwhile (StopClient drops its connection).
            if (!peer.serverSide)
            {
                if (peer.client != null && peer.client.connection == conn) Safe(() => peer.client.TransportDisconnected(NetworkError.Ok));
                continue;
            }
            if (!NetworkServer.active) continue;
            if (conn.connectionId < 0 || conn.connectionId >= NetworkServer.connections.Count || NetworkServer.connections[conn.connectionId] != conn) continue;
            Safe(() => NetworkServer.TransportDisconnected(conn, NetworkError.Ok));
        }
    }

    private void Service(Peer peer, int generation)
    {
        // Read everything available.
        var closed = false;
        var error = NetworkError.Ok;
        while (peer.socket != null)
        {
            if (peer.input.Length - peer.inputCount < 4096) Array.Resize(ref peer.input, peer.input.Length * 2);
            SocketError socketError;
            int n;
            try { n = peer.socket.Receive(peer.input, peer.inputCount, peer.input.Length - peer.inputCount, SocketFlags.None, out socketError); }
            catch (ObjectDisposedException) { closed = true; error = NetworkError.Timeout; break; }
            if (socketError == SocketError.WouldBlock || socketError == SocketError.IOPending) break;
            if (socketError != SocketError.Success) { closed = true; error = NetworkError.Timeout; break; }
            if (n == 0) { closed = true; break; }
            peer.inputCount += n;
        }
        if (peer.broken && !closed) { closed = true; error = NetworkError.Timeout; }

        // Split into frames, then deliver them in order.
        var frames = new List<byte[]>();
        var offset = 0;
        while (peer.inputCount - offset >= 4)
        {
            var length = peer.input[offset] | (peer.input[offset + 1] << 8) | (peer.input[offset + 2] << 16) | (peer.input[offset + 3] << 24);
            if (length < 1 || length > MaxFrame)
            {
                Debug.LogError("Network: bad frame of " + length + " bytes from " + peer.remote + ", closing the connection");
                closed = true;
                error = NetworkError.BadMessage;
                break;
            }
            if (peer.inputCount - offset - 4 < length) break;
            var body = new byte[length];
            Buffer.BlockCopy(peer.input, offset + 4, body, 0, length);
            frames.Add(body);
            offset += 4 + length;
        }
        if (offset > 0)
        {
            Buffer.BlockCopy(peer.input, offset, peer.input, 0, peer.inputCount - offset);
            peer.inputCount -= offset;
        }

        foreach (var body in frames)
        {
            if (generation != m_Generation || peer.state == State.Closed || !m_Peers.Contains(peer)) return;
            switch (body[0])
            {
                case KindHello:
                    if (peer.serverSide || peer.state != State.AwaitHello) break;
                    peer.state = State.Open;
                    Flush(peer);
                    if (peer.client != null && peer.client.connection == peer.conn) Safe(peer.client.TransportConnected);
                    break;
                case KindRefused:
                    if (peer.serverSide) break;
                    ConnectFailed(peer, NetworkError.Timeout, "the server is full");
                    return;
                case KindData:
                    if (peer.state != State.Open || body.Length < 2) break;
                    var payload = new byte[body.Length - 2];
                    Buffer.BlockCopy(body, 2, payload, 0, payload.Length);
                    try { peer.conn.TransportReceive(payload, payload.Length, body[1]); }
                    catch (Exception e) { Engine.LogException(e); }
                    break;
            }
        }

        if (!closed || generation != m_Generation || peer.state == State.Closed || !m_Peers.Contains(peer)) return;
        if (!peer.serverSide && peer.state == State.AwaitHello)
        {
            ConnectFailed(peer, NetworkError.Timeout, "the server closed the connection");
            return;
        }
        Close(peer, false);
        if (peer.serverSide)
        {
            if (NetworkServer.active && peer.conn.connectionId < NetworkServer.connections.Count && NetworkServer.connections[peer.conn.connectionId] == peer.conn)
                Safe(() => NetworkServer.TransportDisconnected(peer.conn, error));
        }
        else if (peer.client != null && peer.client.connection == peer.conn)
        {
            // UNET: an error other than Timeout is reported (Error) before the Disconnect.
            if (error != NetworkError.Ok && error != NetworkError.Timeout) Safe(() => peer.client.TransportError(error));
            if (peer.client.connection == peer.conn) Safe(() => peer.client.TransportDisconnected(error));
        }
    }

    private void FlushAll()
    {
        foreach (var peer in m_Peers.ToArray())
            if (peer.state == State.Open && peer.outputCount > 0) Flush(peer);
    }

    // After LateUpdate: SyncVars, then write what is queued.
    public override void LateUpdate()
    {
        base.LateUpdate();
        FlushAll();
    }

    public override void Reset()
    {
        m_Generation++;
        CloseListener();
        foreach (var peer in m_Peers.ToArray()) CloseSocket(peer);
        m_Peers.Clear();
        m_ByConn.Clear();
        m_LocalDisconnects.Clear();
        base.Reset();
    }
}
