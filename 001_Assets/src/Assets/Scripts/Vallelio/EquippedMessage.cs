/*
 * Network message carrying product id and receipt string pairs, written as a packed count followed
 * by each pair in array order.
 */
using Assets.Scripts.Purchasing;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Vallelio
{
    public class EquippedMessage : MessageBase
    {

        public EquippedMessage() { }
        public EquippedMessage(ProductIdReceipt[] receipts)
        {
            // Size mirrors the array length, so Serialize writes exactly as many pairs as the
            // array holds.
            Size = (uint)receipts.Length;
            Receipts = receipts;
        }

        public uint Size { get; private set; }

        public ProductIdReceipt[] Receipts { get; private set; }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(Size);
            for (var i = 0; i < Size; i++)
            {
                writer.Write(Receipts[i].productId);
                writer.Write(Receipts[i].receipt);
            }
        }

        public override void Deserialize(NetworkReader reader)
        {
            // Reads must match Serialize: first the count, then productId before receipt for each
            // entry; C# evaluates arguments left to right, which keeps that order.
            Size = reader.ReadPackedUInt32();
            Receipts = new ProductIdReceipt[Size];
            for (var i = 0; i < Size; i++)
                Receipts[i] = new ProductIdReceipt(reader.ReadString(), reader.ReadString());
        }

    }
}
