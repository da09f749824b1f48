// Stand-in for Unity's UNET (UnityEngine.Networking): messages (MessageBase, NetworkMessage, MsgType, Channels) and the UnityEngine.Networking.NetworkSystem messages.
namespace UnityEngine.Networking
{
    // Base of network messages; subclasses write and read their own fields.
    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader) { }
        public virtual void Serialize(NetworkWriter writer) { }
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    // A received message: its type, the connection it came from and a reader over its payload.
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
    }

    // UNET's message ids (up to 47 are UNET's own).
    public class MsgType
    {
        public const short ObjectDestroy = 1;
        public const short Rpc = 2;
        public const short ObjectSpawn = 3;
        public const short Owner = 4;
        public const short UpdateVars = 8;
        public const short ObjectSpawnScene = 10;
        public const short SpawnFinished = 12;
        public const short ObjectHide = 13;
        public const short LocalClientAuthority = 15;
        public const short InternalHighest = 31;
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Error = 34;
        public const short Ready = 35;
        public const short NotReady = 36;
        public const short AddPlayer = 37;
        public const short RemovePlayer = 38;
    }

    // The default channel: 0, reliable sequenced.
    public class Channels { public const int DefaultReliable = 0; }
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
        public StringMessage(string v) => value = v;
        public override void Deserialize(NetworkReader reader) => value = reader.ReadString();
        public override void Serialize(NetworkWriter writer) => writer.Write(value);
    }

    public class ErrorMessage : MessageBase
    {
        public int errorCode;
        public override void Deserialize(NetworkReader reader) => errorCode = reader.ReadUInt16();
        public override void Serialize(NetworkWriter writer) => writer.Write((ushort)errorCode);
    }

    public class ReadyMessage : EmptyMessage { }

    // Sent by ClientScene.AddPlayer: the player id and the bytes of the optional extra message.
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
        public override void Deserialize(NetworkReader reader) => playerControllerId = (short)reader.ReadUInt16();
        public override void Serialize(NetworkWriter writer) => writer.Write((ushort)playerControllerId);
    }
}
