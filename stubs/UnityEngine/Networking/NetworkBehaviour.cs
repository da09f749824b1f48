// Stand-in for Unity's UNET (UnityEngine.Networking): NetworkBehaviour (network state, SyncVar dirty bits, Command/Rpc plumbing) and NetworkCRC.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Networking;

// Base of networked scripts. Decompiled Rpcs are registered by hash (RegisterRpcDelegate, called from
// the static constructors the weaver wrote) and sent as [size][type][packed hash][netId][arguments]
// through SendRPCInternal.
[RequireComponent(typeof(NetworkIdentity))]
public class NetworkBehaviour : MonoBehaviour
{
    public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

    internal enum InvokeKind { ClientRpc }

    private class Invoker
    {
        public InvokeKind kind;
        public Type invokeClass;
        public CmdDelegate invokeFunction;
        public string name;
    }

    private static readonly Dictionary<int, Invoker> s_Invokers = new Dictionary<int, Invoker>();

    [NonSerialized] private uint m_SyncVarDirtyBits;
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

    public bool isServer => myView != null && myView.isServer;
    public bool isLocalPlayer => myView != null && myView.isLocalPlayer;
    public bool hasAuthority => myView != null && myView.hasAuthority;
    public NetworkInstanceId netId => myView == null ? NetworkInstanceId.Zero : myView.netId;
    public NetworkConnection connectionToServer => myView == null ? null : myView.connectionToServer;
    public NetworkConnection connectionToClient => myView == null ? null : myView.connectionToClient;

    protected uint syncVarDirtyBits => m_SyncVarDirtyBits;
    [field: NonSerialized] protected bool syncVarHookGuard { get; set; }

    internal NetworkIdentity netIdentity => myView;
    internal uint DirtyBits => m_SyncVarDirtyBits;
    [field: NonSerialized] internal float LastSendTime { get; set; }

    protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
    {
        if (s_Invokers.ContainsKey(cmdHash)) return;
        var name = func.GetMethodInfo().Name;
        foreach (var prefix in new[] { "InvokeCmd", "InvokeRpc", "InvokeTargetRpc", "InvokeSyncEvent", "InvokeSyncList" })
            if (name.StartsWith(prefix, StringComparison.Ordinal)) { name = name.Substring(prefix.Length); break; }
        s_Invokers[cmdHash] = new Invoker { kind = InvokeKind.ClientRpc, invokeClass = invokeClass, invokeFunction = func, name = name };
    }

    internal static bool HasInvoker(int cmdHash, InvokeKind kind) => s_Invokers.TryGetValue(cmdHash, out var inv) && inv.kind == kind;

    internal static string GetCmdHashHandlerName(int cmdHash) =>
        s_Invokers.TryGetValue(cmdHash, out var inv) ? inv.kind + ":" + inv.name : cmdHash.ToString();

    // Runs the registered function for the hash when this behaviour is of the registered class.
    internal bool Invoke(int cmdHash, InvokeKind kind, NetworkReader reader)
    {
        if (!s_Invokers.TryGetValue(cmdHash, out var inv) || inv.kind != kind) return false;
        if (GetType() != inv.invokeClass && !GetType().IsSubclassOf(inv.invokeClass)) return false;
        // The registered function calls the method whose body starts with RemoteCall.Intercept: let it run.
        RemoteCall.RunDelivered(this, inv.name, () => inv.invokeFunction(this, reader));
        return true;
    }

    // Server to the ready observers of this object: the writer holds a whole Rpc message.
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

    // Sets a SyncVar field and marks its bit dirty when the value changes.
    protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
    {
        var changed = value == null ? fieldValue != null : !value.Equals(fieldValue);
        if (!changed) return;
        fieldValue = value;
        SetDirtyBit(dirtyBit);
    }

    public void SetDirtyBit(uint dirtyBit) => m_SyncVarDirtyBits |= dirtyBit;

    public void ClearAllDirtyBits()
    {
        LastSendTime = Time.time;
        m_SyncVarDirtyBits = 0;
    }

    // Writes the SyncVars (all when initialState, else the dirty ones after the dirty mask); true when anything was written.
    public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        if (!initialState) writer.WritePackedUInt32(0);
        return false;
    }

    public virtual void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (!initialState) reader.ReadPackedUInt32();
    }

    public virtual void PreStartClient() { }
    public virtual void OnNetworkDestroy() { }
    public virtual void OnStartServer() { }
    public virtual void OnStartClient() { }
    public virtual void OnStartLocalPlayer() { }
    public virtual void OnStartAuthority() { }
    public virtual void OnStopAuthority() { }
    public virtual bool OnRebuildObservers(HashSet<NetworkConnection> observers, bool initialize) => false;
    public virtual void OnSetLocalVisibility(bool vis) { }
    public virtual bool OnCheckObserver(NetworkConnection conn) => true;

    private static readonly Dictionary<Type, NetworkSettingsAttribute> s_Settings = new Dictionary<Type, NetworkSettingsAttribute>();

    // Seconds between updates: [NetworkSettings(sendInterval)] or 0.1 (cached: the server asks every frame).
    public virtual float GetNetworkSendInterval()
    {
        NetworkSettingsAttribute settings;
        lock (s_Settings)
            if (!s_Settings.TryGetValue(GetType(), out settings)) s_Settings[GetType()] = settings = GetType().GetCustomAttribute<NetworkSettingsAttribute>(true);
        return settings != null ? settings.sendInterval : 0.1f;
    }
}

// Script CRCs that a client checks against the server's (kept, not checked).
public class NetworkCRC
{
    private static readonly Dictionary<string, int> s_Scripts = new Dictionary<string, int>();
    public static bool scriptCRCCheck { get; set; }
    public static void RegisterBehaviour(string name, int channel) => s_Scripts[name] = channel;
}
