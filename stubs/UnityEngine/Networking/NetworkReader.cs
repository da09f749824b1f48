// Stand-in for Unity's UNET (UnityEngine.Networking): NetworkReader, which reads the bytes NetworkWriter writes.
using System;
using System.Text;

namespace UnityEngine.Networking;

// Reads values in UNET's wire format (see NetworkWriter); reading past the end throws.
public class NetworkReader
{
    private const int MaxStringLength = 1024 * 32;
    private static readonly UTF8Encoding Encoding = new UTF8Encoding();

    private byte[] m_Buffer;
    private int m_Pos;
    private int m_Length;

    public NetworkReader() : this(new byte[0]) { }

    public NetworkReader(byte[] buffer)
    {
        m_Buffer = buffer ?? new byte[0];
        m_Length = m_Buffer.Length;
    }

    // Reads what the writer has written so far (a copy).
    public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }

    internal NetworkReader(byte[] buffer, int offset, int count) : this(new byte[count]) => Buffer.BlockCopy(buffer, offset, m_Buffer, 0, count);

    public uint Position => (uint)m_Pos;
    public int Length => m_Length;

    private void Need(int count, string what)
    {
        if (m_Pos + count > m_Length) throw new IndexOutOfRangeException("NetworkReader:" + what + " out of range:" + ToString());
    }

    private ulong ReadLittleEndian(int bytes, string what)
    {
        Need(bytes, what);
        ulong value = 0;
        for (var i = 0; i < bytes; i++) value |= (ulong)m_Buffer[m_Pos++] << (8 * i);
        return value;
    }

    public uint ReadPackedUInt32()
    {
        var a0 = ReadByte();
        if (a0 < 241) return a0;
        var a1 = ReadByte();
        if (a0 <= 248) return (uint)(240 + 256 * (a0 - 241) + a1);
        var a2 = ReadByte();
        if (a0 == 249) return (uint)(2288 + 256 * a1 + a2);
        var a3 = ReadByte();
        if (a0 == 250) return (uint)(a1 + (a2 << 8) + (a3 << 16));
        var a4 = ReadByte();
        if (a0 == 251) return a1 + ((uint)a2 << 8) + ((uint)a3 << 16) + ((uint)a4 << 24);
        throw new IndexOutOfRangeException("ReadPackedUInt32() failure: " + a0);
    }

    public ulong ReadPackedUInt64()
    {
        var a0 = ReadByte();
        if (a0 < 241) return a0;
        var a1 = ReadByte();
        if (a0 <= 248) return 240 + 256 * (ulong)(a0 - 241) + a1;
        var a2 = ReadByte();
        if (a0 == 249) return 2288 + 256 * (ulong)a1 + a2;
        ulong value = a1 | ((ulong)a2 << 8);
        var bytes = a0 - 250 + 3;
        for (var i = 2; i < bytes; i++) value |= (ulong)ReadByte() << (8 * i);
        return value;
    }

    public byte ReadByte()
    {
        Need(1, "ReadByte");
        return m_Buffer[m_Pos++];
    }

    public sbyte ReadSByte() => (sbyte)ReadByte();
    public bool ReadBoolean() => ReadByte() == 1;
    public short ReadInt16() => (short)ReadLittleEndian(2, "ReadInt16");
    public ushort ReadUInt16() => (ushort)ReadLittleEndian(2, "ReadUInt16");
    public int ReadInt32() => (int)ReadLittleEndian(4, "ReadInt32");
    public uint ReadUInt32() => (uint)ReadLittleEndian(4, "ReadUInt32");
    public ulong ReadUInt64() => ReadLittleEndian(8, "ReadUInt64");
    public float ReadSingle() => BitConverter.UInt32BitsToSingle(ReadUInt32());
    public double ReadDouble() => BitConverter.UInt64BitsToDouble(ReadUInt64());

    public decimal ReadDecimal()
    {
        var bits = new int[4];
        for (var i = 0; i < 4; i++) bits[i] = ReadInt32();
        return new decimal(bits);
    }

    // A ushort byte count then UTF-8 bytes; a null string was written as "" and reads as "".
    public string ReadString()
    {
        var numBytes = ReadUInt16();
        if (numBytes == 0) return string.Empty;
        if (numBytes >= MaxStringLength)
            throw new IndexOutOfRangeException("ReadString() too long: " + numBytes);
        Need(numBytes, "ReadString");
        var value = Encoding.GetString(m_Buffer, m_Pos, numBytes);
        m_Pos += numBytes;
        return value;
    }

    public byte[] ReadBytes(int count)
    {
        if (count < 0) throw new IndexOutOfRangeException("NetworkReader ReadBytes " + count);
        Need(count, "ReadBytes");
        var value = new byte[count];
        Buffer.BlockCopy(m_Buffer, m_Pos, value, 0, count);
        m_Pos += count;
        return value;
    }

    // Reads what WriteBytesAndSize wrote (count 0 reads as an empty array).
    public byte[] ReadBytesAndSize()
    {
        var count = ReadUInt16();
        return count == 0 ? new byte[0] : ReadBytes(count);
    }

    public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
    public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
    public Vector4 ReadVector4() => new Vector4(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
    public Color ReadColor() => new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
    public Color32 ReadColor32() => new Color32(ReadByte(), ReadByte(), ReadByte(), ReadByte());
    public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
    public Rect ReadRect() => new Rect(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());

    public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
    public NetworkSceneId ReadSceneId() => new NetworkSceneId(ReadPackedUInt32());

    public NetworkHash128 ReadNetworkHash128()
    {
        Need(16, "ReadNetworkHash128");
        var hash = new NetworkHash128();
        for (var i = 0; i < 16; i++) hash[i] = m_Buffer[m_Pos++];
        return hash;
    }

    // The object with a netId in this world: the server's spawned objects while a server is active, else the client's.
    internal static GameObject FindObject(NetworkInstanceId netId) =>
        netId.IsEmpty() ? null : NetworkServer.active ? NetworkServer.FindLocalObject(netId) : ClientScene.FindLocalObject(netId);

    public GameObject ReadGameObject()
    {
        var netId = ReadNetworkId();
        if (netId.IsEmpty()) return null;
        var go = FindObject(netId);
        if (go == null) Debug.Log("ReadGameObject netId:" + netId + " go: null");
        return go;
    }

    public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
    {
        var msg = new TMsg();
        msg.Deserialize(this);
        return msg;
    }

    public override string ToString() => "NetBuf sz:" + m_Length + " pos:" + m_Pos;
}
