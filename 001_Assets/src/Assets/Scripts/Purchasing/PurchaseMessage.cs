/*
 * Network message carrying a list of receipt strings, written as a packed count followed by each
 * string.
 */
using UnityEngine.Networking;

namespace Assets.Scripts.Purchasing
{
	public class PurchaseMessage : MessageBase
	{
		public PurchaseMessage()
		{
		}

		public PurchaseMessage(string[] receipts)
		{
			Receipts = receipts;
		}

		public string[] Receipts { get; private set; }

		public override void Serialize(NetworkWriter writer)
		{
			// Null and empty both go out as a count of zero, so the receiving side always gets a
			// non-null, possibly empty, array.
			if (Receipts == null || Receipts.Length == 0)
			{
				writer.WritePackedUInt32(0);
			}
			else
			{
				writer.WritePackedUInt32((uint)Receipts.Length);
				foreach (var receipt in Receipts)
				{
					writer.Write(receipt);
				}
			}
		}

		public override void Deserialize(NetworkReader reader)
		{
			var count = reader.ReadPackedUInt32();
			Receipts = new string[count];

			if (count > 0)
			{
				for (uint i = 0; i < count; ++i)
				{
					Receipts[i] = reader.ReadString();
				}
			}
		}
	}
}
