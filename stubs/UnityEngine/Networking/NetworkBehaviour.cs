// Stand-in for Unity's UNET (UnityEngine.Networking): NetworkBehaviour (network state, SyncVar dirty bits, Command/Rpc plumbing) and NetworkCRC.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Base of networked scripts. Commands and RPCs are registered by hash (RegisterCommandDelegate /
    /// RegisterRpcDelegate, called from the static constructors the weaver writes) and sent as
    /// [size][type][packed hash][netId][arguments] through SendCommandInternal / SendRPCInternal.
    /// </summary>
    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

        internal enum InvokeKind { Command, ClientRpc, SyncEvent, SyncList }

        private class Invoker
        {
            public InvokeKind kind;
            public Type invokeClass;
            public CmdDelegate invokeFunction;
            public string name;
        }

        private static readonly Dictionary<int, Invoker> s_Invokers = new Dictionary<int, Invoker>();

        [NonSerialized] private uint m_SyncVarDirtyBits;
        [NonSerialized] private float m_LastSendTime;
        [NonSerialized] private bool m_SyncVarGuard;
        [NonSerialized] private NetworkIdentity m_MyView;

        private NetworkIdentity myView
        {
            get
            {
                if (m_MyView == null)
                {
                    m_MyView = GetComponent<NetworkIdentity>();
                    if (m_MyView == null) Debug.LogError("There is no NetworkIdentity on this object. Please add one.");
                }
                return m_MyView;
            }
        }

        public bool localPlayerAuthority { get { return myView != null && myView.localPlayerAuthority; } }
        public bool isServer { get { return myView != null && myView.isServer; } }
        public bool isClient { get { return myView != null && myView.isClient; } }
        public bool isLocalPlayer { get { return myView != null && myView.isLocalPlayer; } }
        public bool hasAuthority { get { return myView != null && myView.hasAuthority; } }
        public NetworkInstanceId netId { get { return myView == null ? NetworkInstanceId.Zero : myView.netId; } }
        public NetworkConnection connectionToServer { get { return myView == null ? null : myView.connectionToServer; } }
        public NetworkConnection connectionToClient { get { return myView == null ? null : myView.connectionToClient; } }
        public short playerControllerId { get { return myView == null ? (short)-1 : myView.playerControllerId; } }

        protected uint syncVarDirtyBits { get { return m_SyncVarDirtyBits; } }
        protected bool syncVarHookGuard { get { return m_SyncVarGuard; } set { m_SyncVarGuard = value; } }

        internal NetworkIdentity netIdentity { get { return myView; } }
        internal uint DirtyBits { get { return m_SyncVarDirtyBits; } }
        internal float LastSendTime { get { return m_LastSendTime; } set { m_LastSendTime = value; } }

        #region Command and RPC registry

        protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            Register(InvokeKind.Command, invokeClass, cmdHash, func);
        }

        protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            Register(InvokeKind.ClientRpc, invokeClass, cmdHash, func);
        }

        private static void Register(InvokeKind kind, Type invokeClass, int cmdHash, CmdDelegate func)
        {
            if (s_Invokers.ContainsKey(cmdHash)) return;
            var name = func.GetMethodInfo().Name;
            foreach (var prefix in new[] { "InvokeCmd", "InvokeRpc", "InvokeTargetRpc", "InvokeSyncEvent", "InvokeSyncList" })
                if (name.StartsWith(prefix, StringComparison.Ordinal)) { name = name.Substring(prefix.Length); break; }
            s_Invokers[cmdHash] = new Invoker { kind = kind, invokeClass = invokeClass, invokeFunction = func, name = name };
        }

        internal static bool HasInvoker(int cmdHash, InvokeKind kind)
        {
            Invoker inv;
            return s_Invokers.TryGetValue(cmdHash, out inv) && inv.kind == kind;
        }

        internal static string GetCmdHashHandlerName(int cmdHash)
        {
            Invoker inv;
            return s_Invokers.TryGetValue(cmdHash, out inv) ? inv.kind + ":" + inv.name : cmdHash.ToString();
        }

        /// <summary>Runs the registered function for the hash when this behaviour is of the registered class.</summary>
        internal bool Invoke(int cmdHash, InvokeKind kind, NetworkReader reader)
        {
            Invoker inv;
            if (!s_Invokers.TryGetValue(cmdHash, out inv) || inv.kind != kind) return false;
            if (GetType() != inv.invokeClass && !GetType().IsSubclassOf(inv.invokeClass)) return false;
            // The registered function calls the method whose body starts with RemoteCall.Intercept: let it run.
            RemoteCall.RunDelivered(this, inv.name, () => inv.invokeFunction(this, reader));
            return true;
        }

        #endregion

        #region Sending Commands and RPCs

        /// <summary>Client to server: the writer holds a whole Command message (header written by the caller).</summary>
        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
        {
            if (!isLocalPlayer && !hasAuthority)
            {
                Debug.LogWarning("Trying to send command for object without authority.");
                return;
            }
            if (ClientScene.readyConnection == null)
            {
                Debug.LogError("Send command attempted with no client running [client=" + connectionToServer + "].");
                return;
            }
            writer.FinishMessage();
            ClientScene.readyConnection.SendWriter(writer, channelId);
        }

        /// <summary>Server to the ready observers of this object: the writer holds a whole Rpc message.</summary>
        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer)
            {
                Debug.LogWarning("ClientRpc call on un-spawned object");
                return;
            }
            writer.FinishMessage();
            NetworkServer.SendWriterToReady(gameObject, writer, channelId);
        }

        /// <summary>Server to one connection: the writer holds a whole Rpc message.</summary>
        protected void SendTargetRPCInternal(NetworkConnection conn, NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer)
            {
                Debug.LogWarning("TargetRpc call on un-spawned object");
                return;
            }
            writer.FinishMessage();
            conn.SendWriter(writer, channelId);
        }

        #endregion

        #region SyncVars

        /// <summary>Sets a SyncVar field and marks its bit dirty when the value changes.</summary>
        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            var changed = value == null ? fieldValue != null : !value.Equals(fieldValue);
            if (!changed) return;
            fieldValue = value;
            SetDirtyBit(dirtyBit);
        }

        /// <summary>A GameObject SyncVar is sent as its netId.</summary>
        protected void SetSyncVarGameObject(GameObject newGameObject, ref GameObject gameObjectField, uint dirtyBit, ref NetworkInstanceId netIdField)
        {
            if (m_SyncVarGuard) return;
            var newNetId = new NetworkInstanceId();
            if (newGameObject != null)
            {
                var uv = newGameObject.GetComponent<NetworkIdentity>();
                if (uv != null)
                {
                    newNetId = uv.netId;
                    if (newNetId.IsEmpty()) Debug.LogWarning("SetSyncVarGameObject GameObject " + newGameObject + " has a zero netId. Maybe it is not spawned yet?");
                }
            }
            if (newNetId != netIdField)
            {
                gameObjectField = newGameObject;
                netIdField = newNetId;
                SetDirtyBit(dirtyBit);
            }
        }

        public void SetDirtyBit(uint dirtyBit) { m_SyncVarDirtyBits |= dirtyBit; }

        public void ClearAllDirtyBits()
        {
            m_LastSendTime = Time.time;
            m_SyncVarDirtyBits = 0;
        }

        /// <summary>Writes the SyncVars (all when initialState, else the dirty ones after the dirty mask); true when anything was written.</summary>
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            if (!initialState) writer.WritePackedUInt32(0);
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (!initialState) reader.ReadPackedUInt32();
        }

        #endregion

        #region Callbacks

        public virtual void PreStartClient() { }
        public virtual void OnNetworkDestroy() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnStopAuthority() { }
        public virtual bool OnRebuildObservers(HashSet<NetworkConnection> observers, bool initialize) { return false; }
        public virtual void OnSetLocalVisibility(bool vis) { }
        public virtual bool OnCheckObserver(NetworkConnection conn) { return true; }

        /// <summary>The channel for this behaviour's updates: [NetworkSettings(channel)] or 0.</summary>
        public virtual int GetNetworkChannel()
        {
            var settings = Settings(GetType());
            return settings != null ? settings.channel : Channels.DefaultReliable;
        }

        /// <summary>Seconds between updates: [NetworkSettings(sendInterval)] or 0.1.</summary>
        public virtual float GetNetworkSendInterval()
        {
            var settings = Settings(GetType());
            return settings != null ? settings.sendInterval : 0.1f;
        }

        private static readonly Dictionary<Type, NetworkSettingsAttribute> s_Settings = new Dictionary<Type, NetworkSettingsAttribute>();

        /// <summary>The type's [NetworkSettings] (cached: the server asks every frame).</summary>
        private static NetworkSettingsAttribute Settings(Type type)
        {
            lock (s_Settings)
            {
                NetworkSettingsAttribute settings;
                if (!s_Settings.TryGetValue(type, out settings))
                {
                    settings = type.GetCustomAttribute<NetworkSettingsAttribute>(true);
                    s_Settings[type] = settings;
                }
                return settings;
            }
        }

        #endregion
    }

    /// <summary>Script CRCs that a client checks against the server's (kept, not checked).</summary>
    public class NetworkCRC
    {
        private static readonly Dictionary<string, int> s_Scripts = new Dictionary<string, int>();

        public static bool scriptCRCCheck { get; set; }

        public static void RegisterBehaviour(string name, int channel) { s_Scripts[name] = channel; }

        public static void ReinitializeScriptCRCs(Assembly callingAssembly) { }

        internal static Dictionary<string, int> scripts { get { return s_Scripts; } }
    }
}
