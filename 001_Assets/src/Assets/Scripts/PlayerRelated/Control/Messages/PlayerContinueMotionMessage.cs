/*
 * Network message carrying a position, an input id and the time elapsed since that input.
 * Deserialize must read in the order Serialize writes: Vector2, packed uint, then float. The empty
 * constructor lets the receiver create an instance before Deserialize fills it.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Control.Messages {
    public class PlayerContinueMotionMessage : MessageBase {
        public PlayerContinueMotionMessage() { }

        public PlayerContinueMotionMessage(Vector2 position, uint id, float timeSinceID) {
            Position = position;
            ID = id;
            TimeSinceID = timeSinceID;
        }

        public Vector2 Position { get; private set; }
        public uint ID { get; private set; }
        public float TimeSinceID { get; private set; }

        public override void Serialize(NetworkWriter writer) {
            writer.Write(Position);
            writer.WritePackedUInt32(ID);
            writer.Write(TimeSinceID);
        }

        public override void Deserialize(NetworkReader reader) {
            Position = reader.ReadVector2();
            ID = reader.ReadPackedUInt32();
            TimeSinceID = reader.ReadSingle();
        }
    }
}
