/*
 * Network message holding a dictionary from product id to bundle info. It is written as a packed
 * count, then, for each entry, the key string followed by ProductData's address, category byte,
 * crc and version. ProductData.Serialize and Deserialize must keep that field order, since the
 * reader has no markers to find fields.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using UnityEngine.Networking;

namespace Assets.Scripts.Purchasing
{
	public class ProductInfoMessage : MessageBase
	{
		public ProductInfoMessage(Dictionary<string, ProductData> productBundles)
		{
			ProductBundles = productBundles;
		}

		public ProductInfoMessage()
		{
		}

		public Dictionary<string, ProductData> ProductBundles { get; private set; }
		
		public override void Serialize(NetworkWriter writer)
		{
			// Any exception, such as one from a null ProductBundles, is logged and not rethrown,
			// so the writer may hold only part of the message.
			try
			{
				writer.WritePackedUInt32((uint)ProductBundles.Count);

				foreach (KeyValuePair<string, ProductData> kvp in ProductBundles)
				{
					writer.Write(kvp.Key);
					kvp.Value.Serialize(writer);
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Unable to serialize: " + e.Message);
			}
		}

		public override void Deserialize(NetworkReader reader)
		{
			uint count = reader.ReadPackedUInt32();
			// The count sets the initial capacity; a repeated key in the stream makes Add throw.
			ProductBundles = new Dictionary<string, ProductData>((int)count);
			for (int i = 0; i < count; ++i)
			{
				string product = reader.ReadString();
				ProductData data = ProductData.Deserialize(reader);
				ProductBundles.Add(product, data);
			}
		}
	}

	public class ProductData
	{
		public ProductData(string bundleAddress, byte category, uint crc, uint version)
		{
			BundleAddress = bundleAddress;
			Category = category;
			CRC = crc;
			Version = version;
		}

		public string BundleAddress { get; private set; }
		public byte Category { get; private set; }
		public uint CRC { get; private set; }
		public uint Version { get; private set; }

		public void Serialize(NetworkWriter writer)
		{
			writer.Write(BundleAddress);
			writer.Write(Category);
			writer.Write(CRC);
			writer.Write(Version);
		}

		public static ProductData Deserialize(NetworkReader reader)
		{
			var bundleAddress = reader.ReadString();
			var category = reader.ReadByte();
			var crc = reader.ReadUInt32();
			var version = reader.ReadUInt32();
			return new ProductData(bundleAddress, category, crc, version);
		}
	}
}
