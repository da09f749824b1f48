// Stand-in for Unity's UNET (UnityEngine.Networking): NetworkWriter, which writes real bytes in UNET's wire format.
using System;
using System.Text;

namespace UnityEngine.Networking;

// Writes values into a growing byte buffer: little-endian integers, floats as their bits,
// UNET's packed (variable-length) integers, strings as a ushort byte count and UTF-8 bytes,
// networked objects as their netId. StartMessage/FinishMessage frame a message with a
// 2-byte size (of the payload) and a 2-byte message type.
public class NetworkWriter
{
    private const int MaxStringLength = 1024 * 32;
    private static readonly UTF8Encoding Encoding = new UTF8Encoding();

    private byte[] m_Buffer;
    private int m_Pos;

    public NetworkWriter() => m_Buffer = new byte[64];

    // Stand-in helper: the count of bytes written, as an int (Position is a short in UNET).
    internal int Length => m_Pos;

    // A copy of the bytes written.
    public byte[] ToArray()
    {
        var result = new byte[m_Pos];
        Buffer.BlockCopy(m_Buffer, 0, result, 0, m_Pos);
        return result;
    }

    // The internal buffer (may be longer than Position).
    public byte[] AsArray() => m_Buffer;

    public void SeekZero() => m_Pos = 0;

    public void StartMessage(short msgType)
    {
        SeekZero();
        Write((ushort)0);
        Write(msgType);
    }

    // Writes the payload size (everything after the 4-byte header) into the first two bytes.
    public void FinishMessage()
    {
        var size = m_Pos - 4;
        if (size < 0) size = 0;
        if (m_Buffer.Length < 2) Grow(2 - m_Pos);
        m_Buffer[0] = (byte)(size & 0xff);
        m_Buffer[1] = (byte)((size >> 8) & 0xff);
    }

    private void Grow(int count)
    {
        var needed = m_Pos + count;
        if (needed <= m_Buffer.Length) return;
        var size = Math.Max(m_Buffer.Length * 2, 64);
        while (size < needed) size *= 2;
        Array.Resize(ref m_Buffer, size);
    }

    private void WriteByteRaw(byte value)
    {
        Grow(1);
        m_Buffer[m_Pos++] = value;
    }

    private void WriteRaw(byte[] buffer, int offset, int count)
    {
        if (count <= 0) return;
        Grow(count);
        Buffer.BlockCopy(buffer, offset, m_Buffer, m_Pos, count);
        m_Pos += count;
    }

    private void WriteLittleEndian(ulong value, int bytes)
    {
        Grow(bytes);
        for (var i = 0; i < bytes; i++) m_Buffer[m_Pos++] = (byte)((value >> (8 * i)) & 0xff);
    }

    // UNET's variable-length encoding: 0..240 in one byte; 241..2287 as (241 + (v-240)/256, (v-240)%256);
    // 2288..67823 as (249, (v-2288)/256, (v-2288)%256); then 250 + little-endian 3 bytes, 251 + 4 bytes.
    public void WritePackedUInt32(uint value) => WritePackedUInt64(value);

    // As WritePackedUInt32, continuing with 252..255 for 5..8 little-endian bytes.
    public void WritePackedUInt64(ulong value)
    {
        if (value <= 240) WriteByteRaw((byte)value);
        else if (value <= 2287)
        {
            WriteByteRaw((byte)((value - 240) / 256 + 241));
            WriteByteRaw((byte)((value - 240) % 256));
        }
        else if (value <= 67823)
        {
            WriteByteRaw(249);
            WriteByteRaw((byte)((value - 2288) / 256));
            WriteByteRaw((byte)((value - 2288) % 256));
        }
        else
        {
            var bytes = 3;
            while (bytes < 8 && value >> (8 * bytes) != 0) bytes++;
            WriteByteRaw((byte)(250 + bytes - 3));
            WriteLittleEndian(value, bytes);
        }
    }

    public void Write(byte value) => WriteByteRaw(value);
    public void Write(sbyte value) => WriteByteRaw((byte)value);
    public void Write(bool value) => WriteByteRaw(value ? (byte)1 : (byte)0);
    public void Write(short value) => WriteLittleEndian((ushort)value, 2);
    public void Write(ushort value) => WriteLittleEndian(value, 2);
    public void Write(int value) => WriteLittleEndian((uint)value, 4);
    public void Write(uint value) => WriteLittleEndian(value, 4);
    public void Write(ulong value) => WriteLittleEndian(value, 8);
    public void Write(float value) => Write(BitConverter.SingleToUInt32Bits(value));
    public void Write(double value) => Write(BitConverter.DoubleToUInt64Bits(value));

    public void Write(decimal value) { foreach (var b in decimal.GetBits(value)) Write(b); }

    // A ushort byte count then the UTF-8 bytes; null is written as "" (count 0).
    public void Write(string value)
    {
        var bytes = Encoding.GetBytes(value ?? "");
        if (bytes.Length >= MaxStringLength) throw new IndexOutOfRangeException("Serialize(string) too long: " + value.Length);
        Write((ushort)bytes.Length);
        WriteRaw(bytes, 0, bytes.Length);
    }

    public void Write(byte[] buffer, int count)
    {
        if (count > ushort.MaxValue) throw new ArgumentOutOfRangeException(nameof(count), "NetworkWriter Write: buffer is too large (" + count + ") bytes. The maximum buffer size is 64K bytes.");
        WriteRaw(buffer, 0, count);
    }

    // A ushort count then the first count bytes (null or 0 writes count 0).
    public void WriteBytesAndSize(byte[] buffer, int count)
    {
        if (buffer == null || count == 0)
        {
            Write((ushort)0);
            return;
        }
        if (count > ushort.MaxValue) throw new ArgumentOutOfRangeException(nameof(count), "NetworkWriter WriteBytesAndSize: buffer is too large (" + count + ") bytes. The maximum buffer size is 64K bytes.");
        Write((ushort)count);
        WriteRaw(buffer, 0, count);
    }

    public void Write(Vector2 value) { Write(value.x); Write(value.y); }
    public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
    public void Write(Vector4 value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
    public void Write(Color value) { Write(value.r); Write(value.g); Write(value.b); Write(value.a); }
    public void Write(Color32 value) { Write(value.r); Write(value.g); Write(value.b); Write(value.a); }
    public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
    public void Write(Rect value) { Write(value.xMin); Write(value.yMin); Write(value.width); Write(value.height); }

    public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);
    public void Write(NetworkSceneId value) => WritePackedUInt32(value.Value);

    public void Write(NetworkHash128 value) { for (var i = 0; i < 16; i++) WriteByteRaw(value[i]); }

    // Written as the netId of its NetworkIdentity (0 for null or no NetworkIdentity).
    public void Write(GameObject value)
    {
        var uv = value == null ? null : value.GetComponent<NetworkIdentity>();
        if (value != null && uv == null) Debug.LogWarning("NetworkWriter " + value + " has no NetworkIdentity");
        WritePackedUInt32(uv != null ? uv.netId.Value : 0);
    }
}
