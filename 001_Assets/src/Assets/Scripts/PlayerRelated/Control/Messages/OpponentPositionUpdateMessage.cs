/*
 * Network message with an opponent's speed, 2D position, angle and net id. The wire order is
 * speed, position, angle, then id, which differs from the property order. The id uses
 * variable-length packed encoding, so it must be read with ReadPackedUInt32 and the other fields
 * in the same order. ReadMessage uses the empty constructor.
 */
using UnityEngine;
using UnityEngine.Networking;


namespace Assets.Scripts.PlayerRelated.Control.Messages {
    public class OpponentPositionUpdateMessage : MessageBase {
        public OpponentPositionUpdateMessage() { }

        public OpponentPositionUpdateMessage(float speed, Vector2 position, uint netID, float angle) {
            Speed = speed;
            Position = position;
            NetID = netID;
			Angle = angle;
        }

        public float Speed { get; private set; }
        public Vector2 Position { get; private set; }
		public float Angle { get; private set; }
		public uint NetID { get; private set; }

        public override void Serialize(NetworkWriter writer) {
            writer.Write(Speed);
            writer.Write(Position);
			writer.Write (Angle);
            writer.WritePackedUInt32(NetID);
        }

        public override void Deserialize(NetworkReader reader) {
            Speed = reader.ReadSingle();
            Position = reader.ReadVector2();
			Angle = reader.ReadSingle ();
            NetID = reader.ReadPackedUInt32();
        }
    }
}
