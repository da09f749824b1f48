/*
 * Network message carrying one category name, written and read as a single string, so both sides
 * must keep the same field order.
 */
using UnityEngine.Networking;

namespace Assets.Scripts.Purchasing
{
	public class DequipMessage : MessageBase
	{
		public DequipMessage()
		{
		}

		public DequipMessage(string category)
		{
			Category = category;
		}

		public string Category { get; private set; }

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write(Category);
		}

		public override void Deserialize(NetworkReader reader)
		{
			Category = reader.ReadString();
		}
	}
}
