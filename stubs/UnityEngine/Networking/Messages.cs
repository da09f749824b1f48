// Stand-in for Unity's UNET (UnityEngine.Networking): messages (MessageBase, NetworkMessage, MsgType, Channels) and the UnityEngine.Networking.NetworkSystem messages.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>Base of network messages; subclasses write and read their own fields.</summary>
    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader) { }
        public virtual void Serialize(NetworkWriter writer) { }
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    /// <summary>A received message: its type, the connection it came from and a reader over its payload.</summary>
    public class NetworkMessage
    {
        public const int MaxMessageSize = (64 * 1024) - 1;

        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;
        public int channelId;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }

        public void ReadMessage<TMsg>(TMsg msg) where TMsg : MessageBase
        {
            msg.Deserialize(reader);
        }

        public static string Dump(byte[] payload, int sz)
        {
            var sb = new StringBuilder("[");
            for (var i = 0; i < sz && i < payload.Length; i++) sb.Append(payload[i]).Append(' ');
            return sb.Append(']').ToString();
        }
    }

    /// <summary>UNET's message ids; ids up to Highest (47) are UNET's own.</summary>
    public class MsgType
    {
        public const short ObjectDestroy = 1;
        public const short Rpc = 2;
        public const short ObjectSpawn = 3;
        public const short Owner = 4;
        public const short Command = 5;
        public const short LocalPlayerTransform = 6;
        public const short SyncEvent = 7;
        public const short UpdateVars = 8;
        public const short SyncList = 9;
        public const short ObjectSpawnScene = 10;
        public const short NetworkInfo = 11;
        public const short SpawnFinished = 12;
        public const short ObjectHide = 13;
        public const short CRC = 14;
        public const short LocalClientAuthority = 15;
        public const short LocalChildTransform = 16;
        public const short Fragment = 17;
        public const short PeerClientAuthority = 18;
        internal const short UserMessage = 0;
        internal const short HLAPIMsg = 28;
        internal const short LLAPIMsg = 29;
        internal const short HLAPIResend = 30;
        internal const short HLAPIPending = 31;
        public const short InternalHighest = 31;
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Error = 34;
        public const short Ready = 35;
        public const short NotReady = 36;
        public const short AddPlayer = 37;
        public const short RemovePlayer = 38;
        public const short Scene = 39;
        public const short Animation = 40;
        public const short AnimationParameters = 41;
        public const short AnimationTrigger = 42;
        public const short LobbyReadyToBegin = 43;
        public const short LobbySceneLoaded = 44;
        public const short LobbyAddPlayerFailed = 45;
        public const short LobbyReturnToLobby = 46;
        public const short ReconnectPlayer = 47;
        public const short Highest = 47;

        public static string MsgTypeToString(short value)
        {
            foreach (var f in typeof(MsgType).GetFields())
                if (f.IsLiteral && f.FieldType == typeof(short) && (short)f.GetRawConstantValue() == value && f.Name != "InternalHighest" && f.Name != "Highest")
                    return f.Name;
            return "[" + value + "]";
        }
    }

    /// <summary>The default channels: 0 reliable sequenced, 1 unreliable.</summary>
    public class Channels
    {
        public const int DefaultReliable = 0;
        public const int DefaultUnreliable = 1;
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class EmptyMessage : MessageBase
    {
        public override void Deserialize(NetworkReader reader) { }
        public override void Serialize(NetworkWriter writer) { }
    }

    public class StringMessage : MessageBase
    {
        public string value;

        public StringMessage() { }
        public StringMessage(string v) { value = v; }

        public override void Deserialize(NetworkReader reader) { value = reader.ReadString(); }
        public override void Serialize(NetworkWriter writer) { writer.Write(value); }
    }

    public class IntegerMessage : MessageBase
    {
        public int value;

        public IntegerMessage() { }
        public IntegerMessage(int v) { value = v; }

        public override void Deserialize(NetworkReader reader) { value = (int)reader.ReadPackedUInt32(); }
        public override void Serialize(NetworkWriter writer) { writer.WritePackedUInt32((uint)value); }
    }

    public class ErrorMessage : MessageBase
    {
        public int errorCode;

        public override void Deserialize(NetworkReader reader) { errorCode = reader.ReadUInt16(); }
        public override void Serialize(NetworkWriter writer) { writer.Write((ushort)errorCode); }
    }

    public class ReadyMessage : EmptyMessage { }

    public class NotReadyMessage : EmptyMessage { }

    /// <summary>Sent by ClientScene.AddPlayer: the player id and the bytes of the optional extra message.</summary>
    public class AddPlayerMessage : MessageBase
    {
        public short playerControllerId;
        public int msgSize;
        public byte[] msgData;

        public override void Deserialize(NetworkReader reader)
        {
            playerControllerId = (short)reader.ReadUInt16();
            msgData = reader.ReadBytesAndSize();
            msgSize = msgData == null ? 0 : msgData.Length;
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write((ushort)playerControllerId);
            writer.WriteBytesAndSize(msgData, msgSize);
        }
    }

    public class RemovePlayerMessage : MessageBase
    {
        public short playerControllerId;

        public override void Deserialize(NetworkReader reader) { playerControllerId = (short)reader.ReadUInt16(); }
        public override void Serialize(NetworkWriter writer) { writer.Write((ushort)playerControllerId); }
    }
}
