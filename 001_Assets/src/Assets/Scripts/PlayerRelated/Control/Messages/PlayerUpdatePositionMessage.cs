/*
 * Network message carrying a position and an input id, read back in the order written: Vector2,
 * then packed uint. The setters are private, so values come only from the constructor or
 * Deserialize.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Control.Messages {
    public class PlayerUpdatePositionMessage : MessageBase {
        public PlayerUpdatePositionMessage() { }

        public PlayerUpdatePositionMessage(Vector2 position, uint id) {
            Position = position;
            ID = id;
        }

        public Vector2 Position { get; private set; }
        public uint ID { get; private set; }

        public override void Serialize(NetworkWriter writer) {
            writer.Write(Position);
            writer.WritePackedUInt32(ID);
        }

        public override void Deserialize(NetworkReader reader) {
            Position = reader.ReadVector2();
            ID = reader.ReadPackedUInt32();
        }
    }
}
