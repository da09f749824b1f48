/*
 * Network message carrying the top player's 2D position and net id. Deserialize must read the
 * fields in the order Serialize writes them, Vector2 then uint. The empty constructor lets
 * ReadMessage create the object before filling it.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Compass {
    public class TopPlayerMessage : MessageBase {
        public TopPlayerMessage() { }
        public TopPlayerMessage(Vector2 target, uint targetID) {
            Target = target;
            TargetID = targetID;
        }

        public Vector2 Target { get; private set; }
		public uint TargetID { get; private set; }
        
        public override void Serialize(NetworkWriter writer) {
            writer.Write(Target);
            writer.Write(TargetID);
        }

        public override void Deserialize(NetworkReader reader)
        {
            Target = reader.ReadVector2();
            TargetID = reader.ReadUInt32();
        }
    }
}
