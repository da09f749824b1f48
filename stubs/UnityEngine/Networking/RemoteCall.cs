// Stand-in for the Command/ClientRpc/TargetRpc call sites Unity's UNET weaver generates (CallCmdX / CallRpcX / CallTargetRpcX and their InvokeX receivers): the stand-in weaver puts one call to RemoteCall.Intercept at the top of each such method.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Host;

namespace UnityEngine.Networking;

// The weaver inserts, at the top of every game method marked [Command], [ClientRpc] or [TargetRpc]:
// if (UnityEngine.Networking.RemoteCall.Intercept(this, "MethodName", new object[] { args })) return;
// Intercept decides whether the body runs here (false) or the call goes over the network (true).
public static class RemoteCall
{
    internal enum Kind { Command, ClientRpc, TargetRpc }

    internal sealed class Target
    {
        public Kind kind;
        public MethodInfo method;
        public Type[] parameters;
        public int channel;
    }

    // The call being delivered by the stand-in: the first Intercept for this behaviour and name runs its body.
    private sealed class Delivery
    {
        public NetworkBehaviour behaviour;
        public string name;
        public bool consumed;
    }

    // Message types of the calls (UNET's unused internal ids).
    internal const short CommandMsg = 20;
    internal const short RpcMsg = 21;

    [ThreadStatic] private static Delivery s_Delivering;

    private static readonly Dictionary<string, Target> s_Targets = new Dictionary<string, Target>();

    // True when the call was sent over the network or dropped (skip the body); false to run the body here.
    public static bool Intercept(NetworkBehaviour behaviour, string methodName, object[] args)
    {
        var d = s_Delivering;
        if (d != null && !d.consumed && ReferenceEquals(d.behaviour, behaviour) && (d.name == null || d.name == methodName))
        {
            d.consumed = true;
            return false;
        }
        if (ReferenceEquals(behaviour, null)) return false;
        var target = Find(behaviour.GetType(), methodName);
        if (target == null)
        {
            Debug.LogError("RemoteCall: " + behaviour.GetType().Name + "." + methodName + " has no [Command], [ClientRpc] or [TargetRpc] method of that name");
            return false;
        }
        args = args ?? new object[0];
        if (args.Length != target.parameters.Length)
        {
            Debug.LogError("RemoteCall: " + methodName + " called with " + args.Length + " arguments, it takes " + target.parameters.Length);
            return false;
        }
        switch (target.kind)
        {
            case Kind.Command: return InterceptCommand(behaviour, methodName, args, target);
            case Kind.ClientRpc: return InterceptClientRpc(behaviour, methodName, args, target);
            default: return InterceptTargetRpc(behaviour, methodName, args, target);
        }
    }

    private static bool InterceptCommand(NetworkBehaviour behaviour, string methodName, object[] args, Target target)
    {
        if (NetworkServer.active) return false;
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function " + methodName + " called on server.");
            return true;
        }
        if (!behaviour.isLocalPlayer && !behaviour.hasAuthority)
        {
            Debug.LogWarning("Trying to send command for object without authority.");
            return true;
        }
        var conn = ClientScene.readyConnection;
        if (conn == null)
        {
            Debug.LogError("Send command attempted with no client running [client=" + behaviour.connectionToServer + "].");
            return true;
        }
        var writer = Write(CommandMsg, behaviour, methodName, args, target, 0);
        if (writer != null) conn.SendWriter(writer, target.channel);
        return true;
    }

    private static bool InterceptClientRpc(NetworkBehaviour behaviour, string methodName, object[] args, Target target)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function " + methodName + " called on client.");
            return true;
        }
        if (!behaviour.isServer)
        {
            Debug.LogWarning("ClientRpc call on un-spawned object");
            return true;
        }
        var writer = Write(RpcMsg, behaviour, methodName, args, target, 0);
        if (writer != null) NetworkServer.SendWriterToReady(behaviour.gameObject, writer, target.channel);
        return true;
    }

    private static bool InterceptTargetRpc(NetworkBehaviour behaviour, string methodName, object[] args, Target target)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("TargetRPC Function " + methodName + " called on client.");
            return true;
        }
        var conn = args.Length > 0 ? args[0] as NetworkConnection : null;
        if (conn == null)
        {
            Debug.LogError("TargetRPC Function " + methodName + " called without a target connection.");
            return true;
        }
        if (!behaviour.isServer)
        {
            Debug.LogWarning("TargetRpc call on un-spawned object");
            return true;
        }
        var writer = Write(RpcMsg, behaviour, methodName, args, target, 1);
        if (writer != null) conn.SendWriter(writer, target.channel);
        return true;
    }

    // [msgType][netId][behaviour key][method name][arguments from index first].
    private static NetworkWriter Write(short msgType, NetworkBehaviour behaviour, string methodName, object[] args, Target target, int first)
    {
        var writer = new NetworkWriter();
        writer.StartMessage(msgType);
        writer.Write(behaviour.netId);
        NetworkProtocolBackend.WriteBehaviourKey(writer, behaviour);
        // The call is identified by its method-name string, where UNET's generated code writes an
        // integer hash of the method name instead, so messages from this stub do not follow UNET's
        // wire layout.
        writer.Write(methodName);
        try
        {
            for (var i = first; i < args.Length; i++) NetworkSerializer.Write(writer, target.parameters[i], args[i]);
        }
        catch (Exception e)
        {
            Debug.LogError("RemoteCall: could not write the arguments of " + methodName + ": " + e.Message);
            return null;
        }
        writer.FinishMessage();
        return writer;
    }

    // The [Command]/[ClientRpc]/[TargetRpc] method of that name on the type or a base (cached).
    internal static Target Find(Type type, string methodName)
    {
        var key = type.AssemblyQualifiedName + ":" + methodName;
        lock (s_Targets)
        {
            if (s_Targets.TryGetValue(key, out var cached)) return cached;
        }
        Target found = null;
        // The target is found by reflection over the attributes and cached per type and name,
        // where UNET looks incoming calls up in a hash-keyed delegate table filled by
        // weaver-generated registration code.
        for (var t = type; t != null && found == null && t != typeof(NetworkBehaviour); t = t.BaseType)
        {
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name != methodName) continue;
                var cmd = m.GetCustomAttribute<CommandAttribute>(true);
                var rpc = m.GetCustomAttribute<ClientRpcAttribute>(true);
                var trpc = m.GetCustomAttribute<TargetRpcAttribute>(true);
                if (cmd == null && rpc == null && trpc == null) continue;
                found = new Target
                {
                    kind = cmd != null ? Kind.Command : rpc != null ? Kind.ClientRpc : Kind.TargetRpc,
                    method = m,
                    parameters = m.GetParameters().Select(p => p.ParameterType).ToArray(),
                    channel = cmd != null ? cmd.channel : rpc != null ? rpc.channel : trpc.channel,
                };
                break;
            }
        }
        lock (s_Targets) s_Targets[key] = found;
        return found;
    }

    // Runs a call the stand-in received; the behaviour's Intercept lets the body run.
    internal static void RunDelivered(NetworkBehaviour behaviour, string name, Action call)
    {
        var outer = s_Delivering;
        s_Delivering = new Delivery { behaviour = behaviour, name = name };
        try { call(); }
        finally { s_Delivering = outer; }
    }

    // A Command or Rpc message arrived: reads the arguments and runs the method (rpcConnection: the TargetRpc's connection argument).
    internal static void Receive(NetworkBehaviour behaviour, string methodName, NetworkReader reader, Kind expected, NetworkConnection rpcConnection)
    {
        var target = Find(behaviour.GetType(), methodName);
        if (target == null || (expected == Kind.Command) != (target.kind == Kind.Command))
        {
            Debug.LogError("Found no receiver for incoming " + expected + " [" + methodName + "] on " + behaviour.gameObject + ", the server and client should have the same NetworkBehaviour instances [netId=" + behaviour.netId + "].");
            return;
        }
        var args = new object[target.parameters.Length];
        var first = 0;
        if (target.kind == Kind.TargetRpc)
        {
            if (args.Length > 0) args[0] = rpcConnection;
            first = 1;
        }
        try
        {
            for (var i = first; i < args.Length; i++) args[i] = NetworkSerializer.Read(reader, target.parameters[i]);
        }
        catch (Exception e)
        {
            Debug.LogError("RemoteCall: could not read the arguments of " + methodName + ": " + e.Message);
            return;
        }
        RunDelivered(behaviour, methodName, () =>
        {
            try
            {
                target.method.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                Engine.LogException(e.InnerException ?? e);
            }
        });
    }
}
