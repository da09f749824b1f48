/*
 * Network message carrying one Vector3. The empty constructor lets ReadMessage build it, and
 * Deserialize reads back exactly the vector Serialize writes.
 */
using UnityEngine;
using UnityEngine.Networking;


namespace Assets.Scripts.Vallelio {
    public class Vector3Message : MessageBase {
        public Vector3Message() { }

        public Vector3Message(Vector3 vector) {
            this.Vector = vector;
        }

        public Vector3 Vector { get; private set; }

        public override void Deserialize(NetworkReader reader) {
            Vector = reader.ReadVector3();
        }

        public override void Serialize(NetworkWriter writer) {
            writer.Write(Vector);
        }
    }
}
