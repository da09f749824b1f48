/*
 * Network message carrying a single Guid as its text form, so the receiving side gets a string
 * rather than a Guid.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Vallelio
{
    public class ExpUuidMessage : MessageBase
    {

        public ExpUuidMessage() { }
        public ExpUuidMessage(Guid uuid)
        {
            // ToString without a format uses the hyphenated form.
            Uuid = uuid.ToString();
        }

        public string Uuid { get; private set; }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Uuid);
        }

        public override void Deserialize(NetworkReader reader)
        {
            Uuid = reader.ReadString();
        }

    }
}
