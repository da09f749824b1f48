// Stand-in for Unity's UNET (UnityEngine.Networking): NetworkIdentity, the networked identity (netId, assetId, authority, observers) of a GameObject.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine.Networking;

[DisallowMultipleComponent]
public sealed class NetworkIdentity : MonoBehaviour
{
    [SerializeField] private NetworkSceneId m_SceneId;
    [SerializeField] private NetworkHash128 m_AssetId;
    [SerializeField] private bool m_LocalPlayerAuthority;

    [NonSerialized] private bool m_IsClient;
    [NonSerialized] private bool m_IsServer;
    [NonSerialized] private bool m_HasAuthority;
    [NonSerialized] private bool m_IsLocalPlayer;
    [NonSerialized] private bool m_Reset;
    [NonSerialized] private NetworkInstanceId m_NetId;
    [NonSerialized] private NetworkConnection m_ConnectionToServer;
    [NonSerialized] private NetworkConnection m_ConnectionToClient;
    [NonSerialized] private NetworkConnection m_ClientAuthorityOwner;
    [NonSerialized] private List<NetworkConnection> m_Observers;
    [NonSerialized] private NetworkBehaviour[] m_NetworkBehaviours;

    private static uint s_NextNetworkId = 1;

    public bool isClient => m_IsClient;
    public bool isServer => m_IsServer && NetworkServer.active;
    public bool hasAuthority => m_HasAuthority;
    public bool isLocalPlayer => m_IsLocalPlayer;
    public NetworkInstanceId netId => m_NetId;
    public NetworkSceneId sceneId => m_SceneId;
    public NetworkConnection connectionToServer => m_ConnectionToServer;
    public NetworkConnection connectionToClient => m_ConnectionToClient;
    public NetworkConnection clientAuthorityOwner => m_ClientAuthorityOwner;
    public bool localPlayerAuthority => m_LocalPlayerAuthority;

    // The prefab id. Prefabs built in code have no asset GUID: unless one was set (field m_AssetId, as
    // the inspector would), it comes from the prefab's name, an instance's name without "(Clone)".
    public NetworkHash128 assetId
    {
        get
        {
            if (!m_AssetId.IsValid() && gameObject != null)
            {
                var name = gameObject.name ?? string.Empty;
                while (name.EndsWith("(Clone)", StringComparison.Ordinal)) name = name.Substring(0, name.Length - "(Clone)".Length).TrimEnd();
                m_AssetId = NetworkHash128.FromName(name);
            }
            return m_AssetId;
        }
    }

    /// <summary>
    /// This stub gives an empty collection when the identity has no observer list (it never started
    /// on the server or was reset), whereas UNET's observers property returns null in that case.
    /// </summary>
    public ReadOnlyCollection<NetworkConnection> observers => new ReadOnlyCollection<NetworkConnection>(m_Observers ?? new List<NetworkConnection>());

    // The NetworkBehaviours on this object (cached when it starts on the server or a client).
    internal NetworkBehaviour[] NetworkBehaviours => m_NetworkBehaviours ?? (m_NetworkBehaviours = GetComponents<NetworkBehaviour>());

    internal static void ResetStatics() => s_NextNetworkId = 1;

    internal void SetNetworkInstanceId(NetworkInstanceId newNetId)
    {
        m_NetId = newNetId;
        if (newNetId.Value == 0) m_IsServer = false;
    }

    internal void SetSceneId(NetworkSceneId newSceneId) => m_SceneId = newSceneId;

    // A client object made by a spawn handler takes the server's assetId (for its unspawn handler).
    internal void ForceAssetId(NetworkHash128 newAssetId) => m_AssetId = newAssetId;

    internal void SetConnectionToServer(NetworkConnection conn) => m_ConnectionToServer = conn;
    /// <summary>
    /// The player controller id is ignored here, while UNET's NetworkIdentity stores it and exposes
    /// it as playerControllerId.
    /// </summary>
    internal void SetConnectionToClient(NetworkConnection conn, short newPlayerControllerId) => m_ConnectionToClient = conn;

    internal void SetClientOwner(NetworkConnection conn)
    {
        if (m_ClientAuthorityOwner != null) Debug.LogError("SetClientOwner m_ClientAuthorityOwner already set!");
        m_ClientAuthorityOwner = conn;
        m_ClientAuthorityOwner.AddOwnedObject(this);
    }

    internal void ForceAuthority(bool authority)
    {
        if (m_HasAuthority == authority) return;
        m_HasAuthority = authority;
        if (authority) OnStartAuthority();
        else OnStopAuthority();
    }

    /// <summary>
    /// As with SetConnectionToClient, localPlayerControllerId is ignored in this stub, whereas UNET
    /// records it as the identity's playerControllerId.
    /// </summary>
    internal void SetLocalPlayer(short localPlayerControllerId)
    {
        m_IsLocalPlayer = true;
        var hadAuthority = m_HasAuthority;
        if (m_LocalPlayerAuthority) m_HasAuthority = true;
        foreach (var b in NetworkBehaviours)
        {
            Call(b, "OnStartLocalPlayer", () => b.OnStartLocalPlayer());
            if (m_LocalPlayerAuthority && !hadAuthority) Call(b, "OnStartAuthority", () => b.OnStartAuthority());
        }
    }

    internal void SetNotLocalPlayer()
    {
        m_IsLocalPlayer = false;
        if (NetworkServer.active && NetworkServer.localClientActive) return;
        m_HasAuthority = false;
    }

    internal void MarkForReset() => m_Reset = true;

    // Clears the networked state of an unspawned object before it is spawned again.
    internal void ResetIfMarked()
    {
        if (!m_Reset) return;
        m_Reset = false;
        m_IsServer = false;
        m_IsClient = false;
        m_HasAuthority = false;
        m_NetId = NetworkInstanceId.Zero;
        m_IsLocalPlayer = false;
        m_ConnectionToServer = null;
        m_ConnectionToClient = null;
        m_NetworkBehaviours = null;
        ClearObservers();
        m_ClientAuthorityOwner = null;
    }

    private void Call(NetworkBehaviour b, string what, Action call)
    {
        try { call(); }
        catch (Exception e) { Debug.LogError("Exception in " + what + ":" + e.Message + " " + e.StackTrace); }
    }

    internal void OnStartServer(bool allowNonZeroNetId)
    {
        if (m_IsServer) return;
        m_IsServer = true;
        m_HasAuthority = !m_LocalPlayerAuthority;
        m_Observers = new List<NetworkConnection>();
        m_NetworkBehaviours = null;
        if (m_NetId.IsEmpty()) m_NetId = new NetworkInstanceId(s_NextNetworkId++);
        else if (!allowNonZeroNetId)
        {
            Debug.LogError("Object has non-zero netId " + m_NetId + " for " + gameObject);
            return;
        }
        NetworkServer.SetLocalObjectOnServer(m_NetId, this);
        foreach (var b in NetworkBehaviours) Call(b, "OnStartServer", () => b.OnStartServer());
        if (NetworkClient.active && NetworkServer.localClientActive)
        {
            ClientScene.SetLocalObject(m_NetId, gameObject);
            OnStartClient();
        }
        if (m_HasAuthority) OnStartAuthority();
    }

    internal void OnStartClient()
    {
        if (!m_IsClient) m_IsClient = true;
        foreach (var b in NetworkBehaviours)
        {
            Call(b, "PreStartClient", () => b.PreStartClient());
            Call(b, "OnStartClient", () => b.OnStartClient());
        }
    }

    internal void OnStartAuthority() { foreach (var b in NetworkBehaviours) Call(b, "OnStartAuthority", () => b.OnStartAuthority()); }
    internal void OnStopAuthority() { foreach (var b in NetworkBehaviours) Call(b, "OnStopAuthority", () => b.OnStopAuthority()); }

    internal bool OnCheckObserver(NetworkConnection conn)
    {
        foreach (var b in NetworkBehaviours)
        {
            try { if (!b.OnCheckObserver(conn)) return false; }
            catch (Exception e) { Debug.LogError("Exception in OnCheckObserver:" + e.Message + " " + e.StackTrace); }
        }
        return true;
    }

    internal void OnNetworkDestroy()
    {
        foreach (var b in NetworkBehaviours) Call(b, "OnNetworkDestroy", () => b.OnNetworkDestroy());
        m_IsServer = false;
    }

    // Runs the [ClientRpc]/[TargetRpc] with this hash on the behaviour of the registered class.
    internal void HandleRPC(int cmdHash, NetworkReader reader) => HandleInvoke(cmdHash, reader, NetworkBehaviour.InvokeKind.ClientRpc);

    private void HandleInvoke(int cmdHash, NetworkReader reader, NetworkBehaviour.InvokeKind kind)
    {
        if (gameObject == null)
        {
            Debug.LogWarning(kind + " [" + NetworkBehaviour.GetCmdHashHandlerName(cmdHash) + "] received for deleted object [netId=" + m_NetId + "]");
            return;
        }
        if (NetworkBehaviour.HasInvoker(cmdHash, kind))
            foreach (var b in NetworkBehaviours)
                if (b.Invoke(cmdHash, kind, reader)) return;
        Debug.LogError("Found no receiver for incoming " + kind + " [" + NetworkBehaviour.GetCmdHashHandlerName(cmdHash) + "] on " + gameObject + ",  the server and client should have the same NetworkBehaviour instances [netId=" + m_NetId + "].");
    }

    internal void AddObserver(NetworkConnection conn)
    {
        if (m_Observers == null)
        {
            Debug.LogError("AddObserver for " + gameObject + " observer list is null");
            return;
        }
        if (m_Observers.Contains(conn)) return;
        m_Observers.Add(conn);
        conn.visList.Add(this);
        NetworkBackend.Current.ObserverAdded(this, conn);
    }

    internal void RemoveObserver(NetworkConnection conn)
    {
        if (m_Observers == null || !m_Observers.Remove(conn)) return;
        conn.visList.Remove(this);
        NetworkBackend.Current.ObserverRemoved(this, conn);
    }

    // Drops a connection that went away (no message to it).
    internal void RemoveObserverInternal(NetworkConnection conn) => m_Observers?.Remove(conn);

    internal void ClearObservers()
    {
        if (m_Observers == null) return;
        foreach (var conn in m_Observers) conn.visList.Remove(this);
        m_Observers.Clear();
    }

    // Recomputes the observers: the behaviours' OnRebuildObservers, else every ready connection.
    public void RebuildObservers(bool initialize)
    {
        if (m_Observers == null) return;
        var newObservers = new HashSet<NetworkConnection>();
        var custom = false;
        foreach (var b in NetworkBehaviours) custom |= b.OnRebuildObservers(newObservers, initialize);
        if (!custom)
        {
            if (initialize)
                foreach (var conn in NetworkServer.connections)
                    if (conn != null && conn.isReady) AddObserver(conn);
            return;
        }
        foreach (var conn in new List<NetworkConnection>(m_Observers))
            if (!newObservers.Contains(conn)) RemoveObserver(conn);
        foreach (var conn in newObservers)
        {
            if (conn == null) continue;
            if (!conn.isReady)
            {
                Debug.LogWarning("Observer is not ready for " + gameObject + " " + conn);
                continue;
            }
            AddObserver(conn);
        }
    }
}
