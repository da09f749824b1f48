/*
 * JSON shapes for the downloaded IAP list: product id, bundle crc and version.
 */
using System;

namespace Assets.Scripts.Purchasing
{
	[Serializable]
	public class IapData
	{
		public string productId;

		public uint crc;

		public uint version;
	}

	[Serializable]
	public class IapDataArray
	{
		public IapData[] iaps;
	}
}
