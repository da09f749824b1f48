// Stand-in for Unity's UNET object protocol (the ObjectSpawn/ObjectSpawnScene/SpawnFinished/ObjectDestroy/ObjectHide/Owner/UpdateVars/ClientAuthority messages of NetworkServer and ClientScene, SyncVar sending, scene ids): the part of NetworkBackend that any transport shares.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.Host;

namespace UnityEngine.Networking;

// UNET's object protocol over whatever moves the bytes (a subclass supplies the transport):
// the server shows spawned objects to ready connections with their initial state, sends changed
// SyncVars each frame, destroys, owners and authority; the client spawns from prefabs / spawn
// handlers, matches scene objects by sceneId, applies state and runs OnStartClient /
// OnStartLocalPlayer / OnNetworkDestroy. Commands and Rpcs sent by RemoteCall arrive here too.
// Wire formats (each a UNET message: [ushort size][short msgType][payload]):
//   ObjectSpawn       netId, assetId, position, rotation, state
//   ObjectSpawnScene  netId, sceneId, position, rotation, state
//   state             packed count, then per behaviour: key, bytes(blob)
//   UpdateVars        netId, then until the end: key, bytes(blob)
//   blob              byte flags (1: OnSerialize part, 2: SyncVar fields); bytes(OnSerialize output);
//                     packed count, then (packed field index, value) per field
//   key               uint hash of the behaviour's type name, byte occurrence of that type on the object
//   SpawnFinished     packed 0 / 1;  ObjectDestroy, ObjectHide: netId;  Owner: netId, ushort playerControllerId
//   LocalClientAuthority  netId, bool;  RemoteCall.CommandMsg / RpcMsg: netId, key, method name, arguments
internal class NetworkProtocolBackend : NetworkBackend
{
    private static readonly Dictionary<NetworkBehaviour, byte[][]> s_Baselines = new Dictionary<NetworkBehaviour, byte[][]>(ReferenceEqualityComparer.Instance);
    private static readonly Dictionary<Type, uint> s_TypeHashes = new Dictionary<Type, uint>();

    internal static uint TypeHash(Type type)
    {
        lock (s_TypeHashes)
        {
            if (!s_TypeHashes.TryGetValue(type, out var hash))
            {
                hash = SceneIds.Fnv(type.FullName ?? type.Name);
                s_TypeHashes[type] = hash;
            }
            return hash;
        }
    }

    /// <summary>
    /// UNET's spawn and update payloads identify behaviours by their order on the object. This key
    /// names a behaviour by the hash of its type's full name and by how many earlier behaviours on
    /// the object share that type. For example, two behaviours of type A get occurrences 0 and 1.
    /// If one side lacks a behaviour, ReadState skips only that behaviour's blob.
    /// </summary>
    internal static void WriteBehaviourKey(NetworkWriter writer, NetworkBehaviour behaviour)
    {
        var hash = TypeHash(behaviour.GetType());
        byte occurrence = 0;
        var uv = behaviour.netIdentity;
        if (uv != null)
            foreach (var b in uv.NetworkBehaviours)
            {
                if (ReferenceEquals(b, behaviour)) break;
                if (!ReferenceEquals(b, null) && b.GetType() == behaviour.GetType()) occurrence++;
            }
        writer.Write(hash);
        writer.Write(occurrence);
    }

    internal static NetworkBehaviour ReadBehaviour(NetworkReader reader, NetworkIdentity uv)
    {
        var hash = reader.ReadUInt32();
        var occurrence = reader.ReadByte();
        var seen = 0;
        foreach (var b in uv.NetworkBehaviours)
        {
            if (b == null || TypeHash(b.GetType()) != hash) continue;
            if (seen++ == occurrence) return b;
        }
        return null;
    }

    // How a behaviour type's state is sent: its own OnSerialize (decompiled classes) and/or [SyncVar] fields by reflection.
    internal sealed class SyncInfo
    {
        public bool custom;
        public FieldInfo[] fields;
        public MethodInfo[] hooks;

        private static readonly Dictionary<Type, SyncInfo> s_Infos = new Dictionary<Type, SyncInfo>();

        public static SyncInfo For(Type type)
        {
            lock (s_Infos)
            {
                if (s_Infos.TryGetValue(type, out var info)) return info;
                info = Build(type);
                s_Infos[type] = info;
                return info;
            }
        }

        private static bool DeclaresOnSerialize(Type t) =>
            t.GetMethod("OnSerialize", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { typeof(NetworkWriter), typeof(bool) }, null) != null;

        /// <summary>
        /// UNET sends SyncVars only through each class's OnSerialize and dirty bits. Here the
        /// [SyncVar] fields of classes without their own OnSerialize are found by reflection, base
        /// class first and in metadata-token order. Their index in fields is what goes over the
        /// wire, so server and client need the same class layout.
        /// </summary>
        private static SyncInfo Build(Type type)
        {
            var info = new SyncInfo();
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(NetworkBehaviour) && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            info.custom = chain.Any(DeclaresOnSerialize);
            var fields = new List<FieldInfo>();
            var hooks = new List<MethodInfo>();
            foreach (var t in chain)
            {
                // A class with its own OnSerialize (decompiled, weaver output kept) sends its own SyncVars.
                if (DeclaresOnSerialize(t)) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).OrderBy(f => f.MetadataToken))
                {
                    var attr = f.GetCustomAttribute<SyncVarAttribute>(false);
                    if (attr == null) continue;
                    if (!NetworkSerializer.CanSerialize(f.FieldType))
                    {
                        Debug.LogError("SyncVar " + t.Name + "." + f.Name + " of type " + f.FieldType + " cannot be sent over the network");
                        continue;
                    }
                    fields.Add(f);
                    hooks.Add(string.IsNullOrEmpty(attr.hook) ? null : FindHook(type, attr.hook, f));
                }
            }
            info.fields = fields.ToArray();
            info.hooks = hooks.ToArray();
            return info;
        }

        private static MethodInfo FindHook(Type type, string name, FieldInfo field)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length == 1).ToArray();
                var exact = candidates.FirstOrDefault(m => m.GetParameters()[0].ParameterType == field.FieldType)
                    ?? candidates.FirstOrDefault(m => m.GetParameters()[0].ParameterType.IsAssignableFrom(field.FieldType));
                if (exact != null) return exact;
            }
            Debug.LogError("SyncVar hook " + name + " not found on " + type.Name + " for " + field.Name + "; the value is set without a hook");
            return null;
        }
    }

    private static byte[][] Snapshot(NetworkBehaviour b, SyncInfo info)
    {
        var values = new byte[info.fields.Length][];
        for (var i = 0; i < values.Length; i++)
        {
            var w = new NetworkWriter();
            try { NetworkSerializer.Write(w, info.fields[i].FieldType, info.fields[i].GetValue(b)); }
            catch (Exception e)
            {
                Debug.LogError("SyncVar " + info.fields[i].Name + " could not be written: " + e.Message);
                w.SeekZero();
                NetworkSerializer.Write(w, info.fields[i].FieldType, null);
            }
            values[i] = w.ToArray();
        }
        return values;
    }

    private static void WriteBlob(NetworkWriter blob, NetworkWriter custom, byte[][] values, List<int> indices)
    {
        byte flags = 0;
        if (custom != null) flags |= 1;
        if (values != null) flags |= 2;
        blob.Write(flags);
        if (custom != null) blob.WriteBytesAndSize(custom.ToArray(), custom.Length);
        if (values == null) return;
        var count = indices == null ? values.Length : indices.Count;
        blob.WritePackedUInt32((uint)count);
        for (var n = 0; n < count; n++)
        {
            var i = indices == null ? n : indices[n];
            blob.WritePackedUInt32((uint)i);
            blob.Write(values[i], values[i].Length);
        }
    }

    // The whole state of every behaviour (spawn payload); takes the SyncVar baseline when there is none yet.
    private static void WriteInitialState(NetworkIdentity uv, NetworkWriter writer)
    {
        var behaviours = uv.NetworkBehaviours.Where(b => b != null).ToArray();
        writer.WritePackedUInt32((uint)behaviours.Length);
        foreach (var b in behaviours)
        {
            var info = SyncInfo.For(b.GetType());
            NetworkWriter custom = null;
            if (info.custom)
            {
                custom = new NetworkWriter();
                try { b.OnSerialize(custom, true); }
                catch (Exception e) { Engine.LogException(e); custom.SeekZero(); }
            }
            byte[][] values = null;
            if (info.fields.Length > 0)
            {
                values = Snapshot(b, info);
                if (!s_Baselines.ContainsKey(b)) s_Baselines[b] = values.ToArray();
            }
            var blob = new NetworkWriter();
            WriteBlob(blob, custom, values, null);
            WriteBehaviourKey(writer, b);
            writer.WriteBytesAndSize(blob.ToArray(), blob.Length);
        }
    }

    // What changed since the last send (dirty OnSerialize part, changed SyncVar fields); null when nothing.
    private static NetworkWriter Changes(NetworkBehaviour b)
    {
        var info = SyncInfo.For(b.GetType());
        NetworkWriter custom = null;
        if (info.custom && b.DirtyBits != 0)
        {
            custom = new NetworkWriter();
            try { b.OnSerialize(custom, false); }
            catch (Exception e) { Engine.LogException(e); custom = null; }
            b.ClearAllDirtyBits();
        }
        byte[][] values = null;
        List<int> changed = null;
        if (info.fields.Length > 0)
        {
            var now = Snapshot(b, info);
            // UNET learns of a changed SyncVar from the dirty bits its setter raises. Here every
            // field is serialized on each check and compared byte for byte with the baseline, so
            // plain field assignments are sent too. The first check for a behaviour with no
            // baseline only stores one and sends nothing.
            if (!s_Baselines.TryGetValue(b, out var baseline) || baseline.Length != now.Length) s_Baselines[b] = now;
            else
            {
                for (var i = 0; i < now.Length; i++)
                {
                    if (baseline[i].AsSpan().SequenceEqual(now[i])) continue;
                    (changed ?? (changed = new List<int>())).Add(i);
                    baseline[i] = now[i];
                }
                if (changed != null)
                {
                    values = now;
                    b.LastSendTime = Time.time;
                }
            }
        }
        if (custom == null && values == null) return null;
        var blob = new NetworkWriter();
        WriteBlob(blob, custom, values, changed);
        return blob;
    }

    // Each frame on the server: sends the changed state of every spawned object to its ready observers.
    internal static void SendServerUpdates()
    {
        if (!NetworkServer.active)
        {
            if (s_Baselines.Count > 0) s_Baselines.Clear();
            return;
        }
        foreach (var uv in NetworkServer.objects.Values.ToArray())
        {
            if (uv == null || uv.gameObject == null) continue;
            NetworkWriter msg = null;
            foreach (var b in uv.NetworkBehaviours)
            {
                if (b == null) continue;
                float interval;
                // A throwing GetNetworkSendInterval falls back to 0.1 seconds, which is UNET's
                // default send interval.
                try { interval = b.GetNetworkSendInterval(); }
                catch (Exception) { interval = 0.1f; }
                if (Time.time - b.LastSendTime < interval) continue;
                var blob = Changes(b);
                if (blob == null) continue;
                if (msg == null)
                {
                    msg = new NetworkWriter();
                    msg.StartMessage(MsgType.UpdateVars);
                    msg.Write(uv.netId);
                }
                WriteBehaviourKey(msg, b);
                msg.WriteBytesAndSize(blob.ToArray(), blob.Length);
            }
            if (msg == null) continue;
            msg.FinishMessage();
            foreach (var conn in uv.observers)
                if (conn != null && conn.isReady) conn.SendWriter(msg, Channels.DefaultReliable);
        }
    }

    private static NetworkWriter Message(short msgType, NetworkInstanceId netId)
    {
        var w = new NetworkWriter();
        w.StartMessage(msgType);
        w.Write(netId);
        return w;
    }

    private static void Send(NetworkConnection conn, NetworkWriter w)
    {
        w.FinishMessage();
        conn.SendWriter(w, Channels.DefaultReliable);
    }

    public override void RegisterServerHandlers() => NetworkServer.RegisterHandlerSafe(RemoteCall.CommandMsg, OnRemoteCommand);

    public override void ObserverAdded(NetworkIdentity uv, NetworkConnection conn)
    {
        var scene = !uv.sceneId.IsEmpty();
        var w = Message(scene ? MsgType.ObjectSpawnScene : MsgType.ObjectSpawn, uv.netId);
        if (scene) w.Write(uv.sceneId);
        else w.Write(uv.assetId);
        w.Write(uv.transform.position);
        w.Write(uv.transform.rotation);
        WriteInitialState(uv, w);
        Send(conn, w);
    }

    public override void ObserverRemoved(NetworkIdentity uv, NetworkConnection conn) => Send(conn, Message(MsgType.ObjectHide, uv.netId));

    public override void Unspawned(NetworkIdentity uv)
    {
        foreach (var b in uv.NetworkBehaviours) if (!ReferenceEquals(b, null)) s_Baselines.Remove(b);
        if (uv.netId.IsEmpty()) return;
        foreach (var conn in uv.observers)
            if (conn != null) Send(conn, Message(MsgType.ObjectDestroy, uv.netId));
    }

    public override void ClientReady(NetworkConnection conn, bool done)
    {
        var w = new NetworkWriter();
        w.StartMessage(MsgType.SpawnFinished);
        w.WritePackedUInt32(done ? 1u : 0u);
        Send(conn, w);
    }

    public override void PlayerAdded(NetworkConnection conn, PlayerController player)
    {
        if (player.unetView == null) return;
        var w = Message(MsgType.Owner, player.unetView.netId);
        w.Write((ushort)player.playerControllerId);
        Send(conn, w);
    }

    // A Command sent through RemoteCall: runs only when the sender owns the object (its player or client authority).
    private static void OnRemoteCommand(NetworkMessage netMsg)
    {
        var netId = netMsg.reader.ReadNetworkId();
        if (!NetworkServer.objects.TryGetValue(netId, out var uv) || uv == null)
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
        var b = ReadBehaviour(netMsg.reader, uv);
        // The Command is named by its method name string here, where UNET sends a hash.
        // RemoteCall.Receive resolves the name on the behaviour.
        var name = netMsg.reader.ReadString();
        if (b == null)
        {
            Debug.LogError("Found no receiver for incoming Command [" + name + "] on " + uv.gameObject + ", the server and client should have the same NetworkBehaviour instances [netId=" + netId + "].");
            return;
        }
        RemoteCall.Receive(b, name, netMsg.reader, RemoteCall.Kind.Command, null);
    }

    private sealed class PendingOwner
    {
        public NetworkInstanceId netId;
        public short playerControllerId;
        public NetworkConnection conn;
    }

    private sealed class Fixup
    {
        public NetworkBehaviour behaviour;
        public FieldInfo field;
        public MethodInfo hook;
        public NetworkInstanceId netId;
    }

    private static bool s_SpawnFinished;
    private static readonly List<PendingOwner> s_PendingOwners = new List<PendingOwner>();
    private static readonly List<Fixup> s_Fixups = new List<Fixup>();

    public override void RegisterClientHandlers(NetworkClient client)
    {
        s_SpawnFinished = false;
        s_PendingOwners.Clear();
        s_Fixups.Clear();
        ClientScene.PrepareToSpawnSceneObjects();
        client.RegisterHandlerSafe(MsgType.ObjectSpawn, OnObjectSpawn);
        client.RegisterHandlerSafe(MsgType.ObjectSpawnScene, OnObjectSpawnScene);
        client.RegisterHandlerSafe(MsgType.SpawnFinished, OnSpawnFinished);
        client.RegisterHandlerSafe(MsgType.ObjectDestroy, OnObjectDestroy);
        client.RegisterHandlerSafe(MsgType.ObjectHide, OnObjectDestroy);
        client.RegisterHandlerSafe(MsgType.Owner, OnOwner);
        client.RegisterHandlerSafe(MsgType.UpdateVars, OnUpdateVars);
        client.RegisterHandlerSafe(MsgType.LocalClientAuthority, OnClientAuthority);
        client.RegisterHandlerSafe(RemoteCall.RpcMsg, OnRemoteRpc);
        if (!client.handlers.ContainsKey(MsgType.NotReady)) client.RegisterHandlerSafe(MsgType.NotReady, msg => ClientScene.SetNotReady());
    }

    private static void OnObjectSpawn(NetworkMessage netMsg)
    {
        var r = netMsg.reader;
        var netId = r.ReadNetworkId();
        var assetId = r.ReadNetworkHash128();
        var position = r.ReadVector3();
        var rotation = r.ReadQuaternion();
        if (ClientScene.objects.TryGetValue(netId, out var existing) && existing != null)
        {
            Apply(existing, position, rotation, r, netId, netMsg.conn, false);
            return;
        }
        GameObject go;
        var viaHandler = false;
        if (ClientScene.prefabs.TryGetValue(assetId, out var prefab) && prefab != null) go = Object.Instantiate(prefab, position, rotation);
        else if (ClientScene.spawnHandlers.TryGetValue(assetId, out var handler) && handler != null)
        {
            go = handler(position, assetId);
            viaHandler = true;
            if (go == null)
            {
                Debug.LogWarning("Client spawn handler for " + assetId + " returned null");
                return;
            }
        }
        else
        {
            Debug.LogError("Failed to spawn server object, did you forget to add it to the NetworkManager? assetId=" + assetId + " netId=" + netId);
            return;
        }
        var uv = go.GetComponent<NetworkIdentity>();
        if (uv == null)
        {
            Debug.LogError("Client object spawned for " + assetId + " does not have a NetworkIdentity");
            return;
        }
        uv.ResetIfMarked();
        if (viaHandler) uv.ForceAssetId(assetId);
        Apply(uv, position, rotation, r, netId, netMsg.conn, true);
    }

    private static void OnObjectSpawnScene(NetworkMessage netMsg)
    {
        var r = netMsg.reader;
        var netId = r.ReadNetworkId();
        var sceneId = r.ReadSceneId();
        var position = r.ReadVector3();
        var rotation = r.ReadQuaternion();
        if (ClientScene.objects.TryGetValue(netId, out var existing) && existing != null)
        {
            Apply(existing, position, rotation, r, netId, netMsg.conn, false);
            return;
        }
        var uv = SceneIds.FindSceneObject(sceneId);
        if (uv == null)
        {
            // Objects created after the client connected may have no scene id yet. The lookup is
            // retried after PrepareToSpawnSceneObjects gives them ids; UNET's scene objects carry
            // their ids from the built scene.
            ClientScene.PrepareToSpawnSceneObjects();
            uv = SceneIds.FindSceneObject(sceneId);
        }
        if (uv == null)
        {
            Debug.LogError("Spawn scene object not found for " + sceneId + " netId=" + netId + " (scene objects are matched by the hierarchy path of their GameObject, see SceneIds)");
            return;
        }
        uv.ResetIfMarked();
        Apply(uv, position, rotation, r, netId, netMsg.conn, true);
    }

    // UNET's ApplySpawnPayload: activate, place, register, apply the initial state, then (when spawning is finished) OnStartClient and the owner check.
    private static void Apply(NetworkIdentity uv, Vector3 position, Quaternion rotation, NetworkReader state, NetworkInstanceId netId, NetworkConnection conn, bool isNew)
    {
        var go = uv.gameObject;
        if (!go.activeSelf) go.SetActive(true);
        uv.transform.position = position;
        uv.transform.rotation = rotation;
        if (isNew)
        {
            uv.SetNetworkInstanceId(netId);
            ClientScene.SetLocalObject(netId, go);
            uv.SetConnectionToServer(conn);
        }
        ReadState(uv, state, true);
        if (!isNew) return;
        if (s_SpawnFinished)
        {
            uv.OnStartClient();
            CheckForOwner(uv);
            ResolveFixups();
        }
    }

    private static void ReadState(NetworkIdentity uv, NetworkReader reader, bool initial)
    {
        var count = initial ? (int)reader.ReadPackedUInt32() : int.MaxValue;
        for (var i = 0; i < count && reader.Position < reader.Length; i++)
        {
            var b = ReadBehaviour(reader, uv);
            var blob = reader.ReadBytesAndSize();
            if (b == null)
            {
                Debug.LogWarning("State for a NetworkBehaviour that " + uv.gameObject + " does not have [netId=" + uv.netId + "]");
                continue;
            }
            try { ApplyBlob(b, new NetworkReader(blob), initial); }
            catch (Exception e) { Debug.LogError("Could not apply the state of " + b.GetType().Name + " on " + uv.gameObject + ": " + e.Message); }
        }
    }

    private static void ApplyBlob(NetworkBehaviour b, NetworkReader reader, bool initial)
    {
        var info = SyncInfo.For(b.GetType());
        var flags = reader.ReadByte();
        if ((flags & 1) != 0)
        {
            var bytes = reader.ReadBytesAndSize();
            if (info.custom)
            {
                try { b.OnDeserialize(new NetworkReader(bytes), initial); }
                catch (Exception e) { Engine.LogException(e); }
            }
        }
        if ((flags & 2) == 0) return;
        var count = reader.ReadPackedUInt32();
        for (var n = 0; n < count; n++)
        {
            var i = (int)reader.ReadPackedUInt32();
            if (i >= info.fields.Length) throw new IndexOutOfRangeException("SyncVar index " + i + " out of range for " + b.GetType().Name);
            var field = info.fields[i];
            var hook = initial ? null : info.hooks[i];
            var type = field.FieldType;
            object value;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var netId = reader.ReadNetworkId();
                value = NetworkSerializer.Resolve(netId, type);
                if (value == null && !netId.IsEmpty())
                    s_Fixups.Add(new Fixup { behaviour = b, field = field, hook = hook, netId = netId });
            }
            else value = NetworkSerializer.Read(reader, type);
            SetSyncVar(b, field, hook, value);
        }
    }

    private static void SetSyncVar(NetworkBehaviour b, FieldInfo field, MethodInfo hook, object value)
    {
        if (hook == null) field.SetValue(b, value);
        else
        {
            try { hook.Invoke(b, new[] { value }); }
            catch (TargetInvocationException e) { Engine.LogException(e.InnerException ?? e); }
        }
    }

    // GameObject SyncVars whose object was not spawned yet on this client: set once it is.
    private static void ResolveFixups()
    {
        if (s_Fixups.Count == 0) return;
        foreach (var f in s_Fixups.ToArray())
        {
            if (f.behaviour == null) { s_Fixups.Remove(f); continue; }
            var value = NetworkSerializer.Resolve(f.netId, f.field.FieldType);
            if (value == null) continue;
            s_Fixups.Remove(f);
            SetSyncVar(f.behaviour, f.field, f.hook, value);
        }
    }

    private static void OnSpawnFinished(NetworkMessage netMsg)
    {
        if (netMsg.reader.ReadPackedUInt32() == 0)
        {
            s_SpawnFinished = false;
            return;
        }
        foreach (var uv in ClientScene.objects.Values.Where(v => v != null).OrderBy(v => v.netId.Value).ToArray())
        {
            if (uv == null || uv.isClient) continue;
            uv.OnStartClient();
            CheckForOwner(uv);
        }
        s_SpawnFinished = true;
        ResolveFixups();
    }

    private static void CheckForOwner(NetworkIdentity uv)
    {
        foreach (var p in s_PendingOwners.ToArray())
        {
            if (p.netId != uv.netId) continue;
            s_PendingOwners.Remove(p);
            uv.SetConnectionToServer(p.conn);
            ClientScene.SetLocalPlayer(uv, p.playerControllerId);
        }
    }

    private static void OnOwner(NetworkMessage netMsg)
    {
        var netId = netMsg.reader.ReadNetworkId();
        var playerControllerId = (short)netMsg.reader.ReadUInt16();
        if (netMsg.conn.GetPlayerController(playerControllerId, out var old) && old.unetView != null && old.unetView.netId != netId)
            old.unetView.SetNotLocalPlayer();
        if (ClientScene.objects.TryGetValue(netId, out var uv) && uv != null && uv.isClient)
        {
            uv.SetConnectionToServer(netMsg.conn);
            ClientScene.SetLocalPlayer(uv, playerControllerId);
            return;
        }
        s_PendingOwners.Add(new PendingOwner { netId = netId, playerControllerId = playerControllerId, conn = netMsg.conn });
    }

    private static void OnObjectDestroy(NetworkMessage netMsg)
    {
        var netId = netMsg.reader.ReadNetworkId();
        if (!ClientScene.objects.TryGetValue(netId, out var uv)) return;
        if (uv == null)
        {
            ClientScene.SetLocalObject(netId, null);
            return;
        }
        uv.OnNetworkDestroy();
        if (!ClientScene.InvokeUnSpawnHandler(uv.assetId, uv.gameObject))
        {
            if (uv.sceneId.IsEmpty()) Object.Destroy(uv.gameObject);
            else uv.gameObject.SetActive(false);
        }
        ClientScene.SetLocalObject(netId, null);
        uv.MarkForReset();
    }

    private static void OnUpdateVars(NetworkMessage netMsg)
    {
        var netId = netMsg.reader.ReadNetworkId();
        if (!ClientScene.objects.TryGetValue(netId, out var uv) || uv == null)
        {
            Debug.LogWarning("Did not find target for sync message for " + netId);
            return;
        }
        ReadState(uv, netMsg.reader, false);
    }

    private static void OnClientAuthority(NetworkMessage netMsg)
    {
        var netId = netMsg.reader.ReadNetworkId();
        var authority = netMsg.reader.ReadBoolean();
        if (ClientScene.objects.TryGetValue(netId, out var uv) && uv != null) uv.ForceAuthority(authority);
    }

    private static void OnRemoteRpc(NetworkMessage netMsg)
    {
        var netId = netMsg.reader.ReadNetworkId();
        if (!ClientScene.objects.TryGetValue(netId, out var uv) || uv == null)
        {
            Debug.LogWarning("Could not find target object with netId:" + netId + " for RPC call");
            return;
        }
        var b = ReadBehaviour(netMsg.reader, uv);
        var name = netMsg.reader.ReadString();
        if (b == null)
        {
            Debug.LogError("Found no receiver for incoming ClientRpc [" + name + "] on " + uv.gameObject + ", the server and client should have the same NetworkBehaviour instances [netId=" + netId + "].");
            return;
        }
        RemoteCall.Receive(b, name, netMsg.reader, RemoteCall.Kind.ClientRpc, netMsg.conn);
    }

    // Each frame after LateUpdate: send the SyncVars.
    public override void LateUpdate() => SendServerUpdates();

    public override void Reset()
    {
        s_Baselines.Clear();
        s_SpawnFinished = false;
        s_PendingOwners.Clear();
        s_Fixups.Clear();
    }
}

// Scene ids (stand-in only: Unity's editor assigns them when it builds a scene). An object placed in a
// scene with a NetworkIdentity keeps the id set in its m_SceneId field (as the inspector would), else
// gets one from the hierarchy path of its GameObject ("Root/Child/Name", plus "#n" for the n-th
// object with the same path, in creation order). Ids are given to every live, unspawned
// NetworkIdentity without one when the server spawns its scene objects (NetworkServer.SpawnObjects,
// called by StartServer) and when a client connects (ClientScene.PrepareToSpawnSceneObjects), so
// server and client scenes built by the same code, with the same names, agree.
internal static class SceneIds
{
    internal static uint Fnv(string text)
    {
        var hash = 2166136261u;
        foreach (var b in Encoding.UTF8.GetBytes(text))
        {
            hash ^= b;
            hash *= 16777619u;
        }
        return hash;
    }

    internal static string PathOf(GameObject go)
    {
        var parts = new List<string>();
        for (var t = go.transform; t != null; t = t.parent) parts.Insert(0, t.gameObject.name ?? string.Empty);
        return string.Join("/", parts);
    }

    private static IEnumerable<NetworkIdentity> LiveIdentities()
    {
        foreach (var go in Engine.Live().ToArray())
        {
            var uv = go.GetComponent<NetworkIdentity>();
            if (uv != null) yield return uv;
        }
    }

    // Gives a scene id to every live unspawned NetworkIdentity that has none.
    internal static void Assign()
    {
        var all = LiveIdentities().ToArray();
        var used = new HashSet<uint>(all.Where(uv => !uv.sceneId.IsEmpty()).Select(uv => uv.sceneId.Value));
        var candidates = all.Where(uv => uv.sceneId.IsEmpty() && uv.netId.IsEmpty())
            .Select(uv => new { uv, path = PathOf(uv.gameObject) })
            .OrderBy(c => c.path, StringComparer.Ordinal)
            .ThenBy(c => c.uv.gameObject.GetInstanceID());
        foreach (var c in candidates)
        {
            uint id;
            var n = 0;
            do
            {
                id = Fnv(n == 0 ? c.path : c.path + "#" + n);
                // UNET treats a scene id of 0 as empty, so a zero hash is moved to 1 and the
                // object still counts as having an id.
                if (id == 0) id = 1;
                n++;
            } while (used.Contains(id));
            used.Add(id);
            c.uv.SetSceneId(new NetworkSceneId(id));
        }
    }

    // The client's unspawned scene object with this id.
    internal static NetworkIdentity FindSceneObject(NetworkSceneId sceneId)
    {
        foreach (var uv in LiveIdentities())
        {
            if (uv.sceneId != sceneId) continue;
            if (!uv.netId.IsEmpty() && ClientScene.objects.TryGetValue(uv.netId, out var registered) && registered == uv) continue;
            return uv;
        }
        return null;
    }
}
