/*
 * Network message that carries a reference to a networked GameObject, written and read through the
 * networking library's own object encoding.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Vallelio
{
    public class GameObjectMessage : MessageBase
    {

        public GameObjectMessage() { }
        public GameObjectMessage(GameObject go)
        {
            Go = go;
        }

        public GameObject Go { get; private set; }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Go);
        }

        public override void Deserialize(NetworkReader reader)
        {
            // Go is set from whatever the reader resolves, so the parameterless constructor is
            // enough on the receiving side.
            Go = reader.ReadGameObject();
        }

    }
}
