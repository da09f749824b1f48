/*
 * One message type serves both directions of the tag exchange: the name constructor builds a
 * request and the list constructor builds a reply. The wire format is a packed count, then the
 * name, then each tag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Vallelio
{
    public class PlayerTagMessage : MessageBase
    {

        public PlayerTagMessage() { }
        public PlayerTagMessage(string name)
        {
            PlayerName = name;
        }
        public PlayerTagMessage(List<string> tags)
        {
            Size = (uint)tags.Count;
            // Copies the list into a new array sized by its count, so later changes to the list do
            // not reach the message.
            Tags = new string[Size];
            var curIndex = 0;
            foreach (var tag in tags)
            {
                Tags[curIndex] = tag;
                curIndex++;
            }
        }

        public uint Size { get; private set; }

        public string PlayerName { get; private set; }

        public string[] Tags { get; private set; }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(Size);
            // The name is written in both directions, which keeps the read order fixed for
            // Deserialize.
            writer.Write(PlayerName);
            // For a request, Size is 0, so the loop never touches Tags.
            for (var i = 0; i < Size; i++)
                writer.Write(Tags[i]);
        }

        public override void Deserialize(NetworkReader reader)
        {
            Size = reader.ReadPackedUInt32();
            PlayerName = reader.ReadString();
            Tags = new string[Size];
            for (var i = 0; i < Size; i++)
                Tags[i] = reader.ReadString();
        }

    }
}
