// Stand-in for Unity's UNET (UnityEngine.Networking): NetworkIdentity, the networked identity (netId, assetId, authority, observers) of a GameObject.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine.Networking
{
    [DisallowMultipleComponent]
    public sealed class NetworkIdentity : MonoBehaviour
    {
        [SerializeField] private NetworkSceneId m_SceneId;
        [SerializeField] private NetworkHash128 m_AssetId;
        [SerializeField] private bool m_ServerOnly;
        [SerializeField] private bool m_LocalPlayerAuthority;

        [NonSerialized] private bool m_IsClient;
        [NonSerialized] private bool m_IsServer;
        [NonSerialized] private bool m_HasAuthority;
        [NonSerialized] private bool m_IsLocalPlayer;
        [NonSerialized] private bool m_Reset;
        [NonSerialized] private NetworkInstanceId m_NetId;
        [NonSerialized] private short m_PlayerId = -1;
        [NonSerialized] private NetworkConnection m_ConnectionToServer;
        [NonSerialized] private NetworkConnection m_ConnectionToClient;
        [NonSerialized] private NetworkConnection m_ClientAuthorityOwner;
        [NonSerialized] private List<NetworkConnection> m_Observers;
        [NonSerialized] private NetworkBehaviour[] m_NetworkBehaviours;

        private static uint s_NextNetworkId = 1;

        public bool isClient { get { return m_IsClient; } }
        public bool isServer { get { return m_IsServer && NetworkServer.active; } }
        public bool hasAuthority { get { return m_HasAuthority; } }
        public bool isLocalPlayer { get { return m_IsLocalPlayer; } }
        public NetworkInstanceId netId { get { return m_NetId; } }
        public NetworkSceneId sceneId { get { return m_SceneId; } }
        public short playerControllerId { get { return m_PlayerId; } }
        public NetworkConnection connectionToServer { get { return m_ConnectionToServer; } }
        public NetworkConnection connectionToClient { get { return m_ConnectionToClient; } }
        public NetworkConnection clientAuthorityOwner { get { return m_ClientAuthorityOwner; } }
        public bool serverOnly { get { return m_ServerOnly; } set { m_ServerOnly = value; } }
        public bool localPlayerAuthority { get { return m_LocalPlayerAuthority; } set { m_LocalPlayerAuthority = value; } }

        /// <summary>
        /// The prefab id. Prefabs built in code have no asset GUID: unless one was set (field m_AssetId, as
        /// the inspector would), it comes from the prefab's name, an instance's name without "(Clone)".
        /// </summary>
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

        public ReadOnlyCollection<NetworkConnection> observers
        {
            get { return new ReadOnlyCollection<NetworkConnection>(m_Observers ?? new List<NetworkConnection>()); }
        }

        /// <summary>The NetworkBehaviours on this object (cached when it starts on the server or a client).</summary>
        internal NetworkBehaviour[] NetworkBehaviours
        {
            get { return m_NetworkBehaviours ?? (m_NetworkBehaviours = GetComponents<NetworkBehaviour>()); }
        }

        internal static NetworkInstanceId GetNextNetworkId() { return new NetworkInstanceId(s_NextNetworkId++); }

        internal static void ResetStatics() { s_NextNetworkId = 1; }

        #region State set by the server and client scene

        internal void SetDynamicAssetId(NetworkHash128 newAssetId)
        {
            if (!m_AssetId.IsValid() || m_AssetId.Equals(newAssetId)) m_AssetId = newAssetId;
            else Debug.LogWarning("SetDynamicAssetId object already has an assetId <" + m_AssetId + ">");
        }

        internal void SetNetworkInstanceId(NetworkInstanceId newNetId)
        {
            m_NetId = newNetId;
            if (newNetId.Value == 0) m_IsServer = false;
        }

        internal void SetSceneId(NetworkSceneId newSceneId) { m_SceneId = newSceneId; }

        /// <summary>A client object made by a spawn handler takes the server's assetId (for its unspawn handler).</summary>
        internal void ForceAssetId(NetworkHash128 newAssetId) { m_AssetId = newAssetId; }

        internal void SetConnectionToServer(NetworkConnection conn) { m_ConnectionToServer = conn; }

        internal void SetConnectionToClient(NetworkConnection conn, short newPlayerControllerId)
        {
            m_PlayerId = newPlayerControllerId;
            m_ConnectionToClient = conn;
        }

        internal void SetClientOwner(NetworkConnection conn)
        {
            if (m_ClientAuthorityOwner != null) Debug.LogError("SetClientOwner m_ClientAuthorityOwner already set!");
            m_ClientAuthorityOwner = conn;
            m_ClientAuthorityOwner.AddOwnedObject(this);
        }

        internal void ClearClientOwner() { m_ClientAuthorityOwner = null; }

        internal void ForceAuthority(bool authority)
        {
            if (m_HasAuthority == authority) return;
            m_HasAuthority = authority;
            if (authority) OnStartAuthority();
            else OnStopAuthority();
        }

        internal void SetLocalPlayer(short localPlayerControllerId)
        {
            m_IsLocalPlayer = true;
            m_PlayerId = localPlayerControllerId;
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

        internal void MarkForReset() { m_Reset = true; }

        /// <summary>Clears the networked state of an unspawned object before it is spawned again.</summary>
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
            m_PlayerId = -1;
            m_NetworkBehaviours = null;
            ClearObservers();
            m_ClientAuthorityOwner = null;
        }

        #endregion

        #region Callbacks to the behaviours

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
            if (m_NetId.IsEmpty())
            {
                m_NetId = GetNextNetworkId();
            }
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

        internal void OnStartAuthority()
        {
            foreach (var b in NetworkBehaviours) Call(b, "OnStartAuthority", () => b.OnStartAuthority());
        }

        internal void OnStopAuthority()
        {
            foreach (var b in NetworkBehaviours) Call(b, "OnStopAuthority", () => b.OnStopAuthority());
        }

        internal void OnSetLocalVisibility(bool vis)
        {
            foreach (var b in NetworkBehaviours) Call(b, "OnSetLocalVisibility", () => b.OnSetLocalVisibility(vis));
        }

        internal bool OnCheckObserver(NetworkConnection conn)
        {
            foreach (var b in NetworkBehaviours)
            {
                try
                {
                    if (!b.OnCheckObserver(conn)) return false;
                }
                catch (Exception e)
                {
                    Debug.LogError("Exception in OnCheckObserver:" + e.Message + " " + e.StackTrace);
                }
            }
            return true;
        }

        internal void OnNetworkDestroy()
        {
            foreach (var b in NetworkBehaviours) Call(b, "OnNetworkDestroy", () => b.OnNetworkDestroy());
            m_IsServer = false;
        }

        /// <summary>Runs the [Command] with this hash on the behaviour of the registered class.</summary>
        internal void HandleCommand(int cmdHash, NetworkReader reader) { HandleInvoke(cmdHash, reader, NetworkBehaviour.InvokeKind.Command); }

        /// <summary>Runs the [ClientRpc]/[TargetRpc] with this hash on the behaviour of the registered class.</summary>
        internal void HandleRPC(int cmdHash, NetworkReader reader) { HandleInvoke(cmdHash, reader, NetworkBehaviour.InvokeKind.ClientRpc); }

        private void HandleInvoke(int cmdHash, NetworkReader reader, NetworkBehaviour.InvokeKind kind)
        {
            if (gameObject == null)
            {
                Debug.LogWarning(kind + " [" + NetworkBehaviour.GetCmdHashHandlerName(cmdHash) + "] received for deleted object [netId=" + m_NetId + "]");
                return;
            }
            if (!NetworkBehaviour.HasInvoker(cmdHash, kind))
            {
                Debug.LogError("Found no receiver for incoming " + kind + " [" + NetworkBehaviour.GetCmdHashHandlerName(cmdHash) + "] on " + gameObject + ",  the server and client should have the same NetworkBehaviour instances [netId=" + m_NetId + "].");
                return;
            }
            foreach (var b in NetworkBehaviours)
                if (b.Invoke(cmdHash, kind, reader)) return;
            Debug.LogError("Found no receiver for incoming " + kind + " [" + NetworkBehaviour.GetCmdHashHandlerName(cmdHash) + "] on " + gameObject + ",  the server and client should have the same NetworkBehaviour instances [netId=" + m_NetId + "].");
        }

        #endregion

        #region Observers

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

        /// <summary>Drops a connection that went away (no message to it).</summary>
        internal void RemoveObserverInternal(NetworkConnection conn)
        {
            if (m_Observers != null) m_Observers.Remove(conn);
        }

        internal void ClearObservers()
        {
            if (m_Observers == null) return;
            foreach (var conn in m_Observers) conn.visList.Remove(this);
            m_Observers.Clear();
        }

        /// <summary>Recomputes the observers: the behaviours' OnRebuildObservers, else every ready connection.</summary>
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

        #endregion
    }
}
