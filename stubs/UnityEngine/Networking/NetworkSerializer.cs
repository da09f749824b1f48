// Stand-in for the serialization code Unity's UNET weaver generates (SyncVar values, Command/ClientRpc/TargetRpc arguments): one value writer/reader by type, over NetworkWriter/NetworkReader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.Networking;

// Writes and reads a value of a given type, as the weaver's generated code would: primitives
// (int/uint/long/ulong packed), string, enums (as their underlying type), Unity structs,
// NetworkInstanceId/SceneId/Hash128, GameObject / NetworkIdentity / Transform / other components
// (as the netId of their NetworkIdentity, resolved among this world's spawned objects), arrays and
// List<T> (packed count + 1, 0 for null), MessageBase, and plain structs/classes field by field.
internal static class NetworkSerializer
{
    private const int MaxDepth = 32;
    private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
    private static readonly HashSet<Type> s_Warned = new HashSet<Type>();

    // True when values of the type can be sent.
    public static bool CanSerialize(Type type) => CanSerialize(type, 0);

    private static bool CanSerialize(Type type, int depth)
    {
        if (depth > MaxDepth) return false;
        if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)) return true;
        if (type.IsArray) return type.GetArrayRank() == 1 && CanSerialize(type.GetElementType(), depth + 1);
        if (IsList(type)) return CanSerialize(type.GetGenericArguments()[0], depth + 1);
        if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) return true;
        if (typeof(Object).IsAssignableFrom(type)) return false;
        if (typeof(MessageBase).IsAssignableFrom(type)) return !type.IsAbstract;
        if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsPointer || type.IsAbstract) return false;
        if (type.IsGenericTypeDefinition || type.ContainsGenericParameters) return false;
        if (IsBuiltinStruct(type)) return true;
        if (type == typeof(object) || type == typeof(NetworkConnection) || typeof(NetworkConnection).IsAssignableFrom(type)) return false;
        if (!type.IsValueType && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return false;
        return true;
    }

    private static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);

    private static bool IsBuiltinStruct(Type type)
    {
        return type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Quaternion)
            || type == typeof(Color) || type == typeof(Color32) || type == typeof(Rect)
            || type == typeof(NetworkInstanceId) || type == typeof(NetworkSceneId) || type == typeof(NetworkHash128);
    }

    public static void Write(NetworkWriter writer, Type type, object value) => Write(writer, type, value, 0);

    private static void Write(NetworkWriter writer, Type type, object value, int depth)
    {
        if (depth > MaxDepth) throw new InvalidOperationException("NetworkSerializer: value nested too deeply (" + type + ")");

        if (type.IsEnum)
        {
            var underlying = Enum.GetUnderlyingType(type);
            Write(writer, underlying, value == null ? Activator.CreateInstance(underlying) : Convert.ChangeType(value, underlying), depth + 1);
            return;
        }
        if (type.IsPrimitive || type == typeof(decimal))
        {
            WritePrimitive(writer, type, value ?? Activator.CreateInstance(type));
            return;
        }
        if (type == typeof(string)) { writer.Write((string)value ?? string.Empty); return; }

        if (type == typeof(Vector2)) { writer.Write(value == null ? default(Vector2) : (Vector2)value); return; }
        if (type == typeof(Vector3)) { writer.Write(value == null ? default(Vector3) : (Vector3)value); return; }
        if (type == typeof(Vector4)) { writer.Write(value == null ? default(Vector4) : (Vector4)value); return; }
        if (type == typeof(Quaternion)) { writer.Write(value == null ? default(Quaternion) : (Quaternion)value); return; }
        if (type == typeof(Color)) { writer.Write(value == null ? default(Color) : (Color)value); return; }
        if (type == typeof(Color32)) { writer.Write(value == null ? default(Color32) : (Color32)value); return; }
        if (type == typeof(Rect)) { writer.Write(value == null ? default(Rect) : (Rect)value); return; }
        if (type == typeof(NetworkInstanceId)) { writer.Write(value == null ? default(NetworkInstanceId) : (NetworkInstanceId)value); return; }
        if (type == typeof(NetworkSceneId)) { writer.Write(value == null ? default(NetworkSceneId) : (NetworkSceneId)value); return; }
        if (type == typeof(NetworkHash128)) { writer.Write(value == null ? default(NetworkHash128) : (NetworkHash128)value); return; }

        if (type == typeof(GameObject)) { writer.Write(NetIdOf(value as Object)); return; }
        if (typeof(Component).IsAssignableFrom(type)) { writer.Write(NetIdOf(value as Object)); return; }

        if (type == typeof(byte[]))
        {
            var bytes = (byte[])value;
            writer.WritePackedUInt32(bytes == null ? 0u : (uint)bytes.Length + 1);
            if (bytes != null) writer.Write(bytes, bytes.Length);
            return;
        }
        if (type.IsArray)
        {
            var array = (Array)value;
            writer.WritePackedUInt32(array == null ? 0u : (uint)array.Length + 1);
            if (array == null) return;
            var element = type.GetElementType();
            for (var i = 0; i < array.Length; i++) Write(writer, element, array.GetValue(i), depth + 1);
            return;
        }
        if (IsList(type))
        {
            var list = (IList)value;
            writer.WritePackedUInt32(list == null ? 0u : (uint)list.Count + 1);
            if (list == null) return;
            var element = type.GetGenericArguments()[0];
            foreach (var item in list) Write(writer, element, item, depth + 1);
            return;
        }
        if (typeof(MessageBase).IsAssignableFrom(type))
        {
            writer.Write(value != null);
            if (value != null) ((MessageBase)value).Serialize(writer);
            return;
        }
        // Unity's weaver rejects a type it cannot serialize when the scripts are built, but this
        // stub checks at run time by reflection. It logs one error per type and writes no bytes
        // for the value. Read does the same on its side and returns the type's default.
        if (!CanSerialize(type))
        {
            WarnOnce(type);
            return;
        }
        if (!type.IsValueType)
        {
            writer.Write(value != null);
            if (value == null) return;
        }
        else if (value == null)
        {
            value = Activator.CreateInstance(type);
        }
        foreach (var f in FieldsOf(type)) Write(writer, f.FieldType, f.GetValue(value), depth + 1);
    }

    private static void WritePrimitive(NetworkWriter writer, Type type, object value)
    {
        switch (Type.GetTypeCode(type))
        {
            case TypeCode.Boolean: writer.Write((bool)value); return;
            case TypeCode.Byte: writer.Write((byte)value); return;
            case TypeCode.SByte: writer.Write((sbyte)value); return;
            case TypeCode.Char: writer.Write((ushort)(char)value); return;
            case TypeCode.Int16: writer.Write((short)value); return;
            case TypeCode.UInt16: writer.Write((ushort)value); return;
            case TypeCode.Int32: writer.WritePackedUInt32((uint)(int)value); return;
            case TypeCode.UInt32: writer.WritePackedUInt32((uint)value); return;
            case TypeCode.Int64: writer.WritePackedUInt64((ulong)(long)value); return;
            case TypeCode.UInt64: writer.WritePackedUInt64((ulong)value); return;
            case TypeCode.Single: writer.Write((float)value); return;
            case TypeCode.Double: writer.Write((double)value); return;
            case TypeCode.Decimal: writer.Write((decimal)value); return;
        }
        if (type == typeof(IntPtr) || type == typeof(UIntPtr)) { writer.WritePackedUInt64(0); return; }
        WarnOnce(type);
    }

    private static NetworkInstanceId NetIdOf(Object obj)
    {
        if (obj == null) return NetworkInstanceId.Zero;
        var go = obj as GameObject ?? (obj as Component)?.gameObject;
        if (go == null) return NetworkInstanceId.Zero;
        var uv = go.GetComponent<NetworkIdentity>();
        if (uv == null)
        {
            Debug.LogWarning("NetworkWriter " + go + " has no NetworkIdentity");
            return NetworkInstanceId.Zero;
        }
        return uv.netId;
    }

    public static object Read(NetworkReader reader, Type type) => Read(reader, type, 0);

    private static object Read(NetworkReader reader, Type type, int depth)
    {
        if (depth > MaxDepth) throw new InvalidOperationException("NetworkSerializer: value nested too deeply (" + type + ")");

        if (type.IsEnum) return Enum.ToObject(type, Read(reader, Enum.GetUnderlyingType(type), depth + 1));
        if (type.IsPrimitive || type == typeof(decimal)) return ReadPrimitive(reader, type);
        if (type == typeof(string)) return reader.ReadString();

        if (type == typeof(Vector2)) return reader.ReadVector2();
        if (type == typeof(Vector3)) return reader.ReadVector3();
        if (type == typeof(Vector4)) return reader.ReadVector4();
        if (type == typeof(Quaternion)) return reader.ReadQuaternion();
        if (type == typeof(Color)) return reader.ReadColor();
        if (type == typeof(Color32)) return reader.ReadColor32();
        if (type == typeof(Rect)) return reader.ReadRect();
        if (type == typeof(NetworkInstanceId)) return reader.ReadNetworkId();
        if (type == typeof(NetworkSceneId)) return reader.ReadSceneId();
        if (type == typeof(NetworkHash128)) return reader.ReadNetworkHash128();

        if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) return Resolve(reader.ReadNetworkId(), type);

        if (type == typeof(byte[]))
        {
            var count = reader.ReadPackedUInt32();
            return count == 0 ? null : reader.ReadBytes((int)count - 1);
        }
        if (type.IsArray)
        {
            var count = reader.ReadPackedUInt32();
            if (count == 0) return null;
            var element = type.GetElementType();
            var array = Array.CreateInstance(element, (int)count - 1);
            for (var i = 0; i < array.Length; i++) array.SetValue(Read(reader, element, depth + 1), i);
            return array;
        }
        if (IsList(type))
        {
            var count = reader.ReadPackedUInt32();
            if (count == 0) return null;
            var element = type.GetGenericArguments()[0];
            var list = (IList)Activator.CreateInstance(type);
            for (var i = 0; i < count - 1; i++) list.Add(Read(reader, element, depth + 1));
            return list;
        }
        if (typeof(MessageBase).IsAssignableFrom(type))
        {
            if (!reader.ReadBoolean()) return null;
            var msg = (MessageBase)Activator.CreateInstance(type, true);
            msg.Deserialize(reader);
            return msg;
        }
        if (!CanSerialize(type))
        {
            WarnOnce(type);
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
        if (!type.IsValueType && !reader.ReadBoolean()) return null;
        var result = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
        foreach (var f in FieldsOf(type)) f.SetValue(result, Read(reader, f.FieldType, depth + 1));
        return result;
    }

    private static object ReadPrimitive(NetworkReader reader, Type type)
    {
        switch (Type.GetTypeCode(type))
        {
            case TypeCode.Boolean: return reader.ReadBoolean();
            case TypeCode.Byte: return reader.ReadByte();
            case TypeCode.SByte: return reader.ReadSByte();
            case TypeCode.Char: return (char)reader.ReadUInt16();
            case TypeCode.Int16: return reader.ReadInt16();
            case TypeCode.UInt16: return reader.ReadUInt16();
            case TypeCode.Int32: return (int)reader.ReadPackedUInt32();
            case TypeCode.UInt32: return reader.ReadPackedUInt32();
            case TypeCode.Int64: return (long)reader.ReadPackedUInt64();
            case TypeCode.UInt64: return reader.ReadPackedUInt64();
            case TypeCode.Single: return reader.ReadSingle();
            case TypeCode.Double: return reader.ReadDouble();
            case TypeCode.Decimal: return reader.ReadDecimal();
        }
        if (type == typeof(IntPtr)) { reader.ReadPackedUInt64(); return IntPtr.Zero; }
        if (type == typeof(UIntPtr)) { reader.ReadPackedUInt64(); return UIntPtr.Zero; }
        WarnOnce(type);
        return Activator.CreateInstance(type);
    }

    // The object with this netId in this world (GameObject, or the component of the type on it); null when not found.
    internal static object Resolve(NetworkInstanceId netId, Type type)
    {
        if (netId.IsEmpty()) return null;
        var go = NetworkReader.FindObject(netId);
        if (go == null) return null;
        if (type == typeof(GameObject)) return go;
        if (type == typeof(Transform)) return go.transform;
        var c = go.GetComponent(type);
        return c == null ? null : c;
    }

    // The fields sent for a plain struct or class: instance fields not marked [NonSerialized], base class first, in declaration order.
    internal static FieldInfo[] FieldsOf(Type type)
    {
        lock (s_Fields)
        {
            if (s_Fields.TryGetValue(type, out var fields)) return fields;
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            var list = new List<FieldInfo>();
            // Private fields are sent here too. Unity's weaver writes only the non-private
            // instance fields of a struct.
            foreach (var t in chain)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType) && CanSerialize(f.FieldType, 1))
                    .OrderBy(f => f.MetadataToken));
            fields = list.ToArray();
            s_Fields[type] = fields;
            return fields;
        }
    }

    private static void WarnOnce(Type type)
    {
        lock (s_Warned)
        {
            if (!s_Warned.Add(type)) return;
        }
        Debug.LogError("NetworkSerializer: values of type " + type + " cannot be sent over the network");
    }
}
