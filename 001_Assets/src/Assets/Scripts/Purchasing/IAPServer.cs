/*
 * Server side of the equipment exchange. It handles message type 54, which the client sends with
 * one receipt per category slot, and records each category's equipped product id for that
 * connection in GameManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

using Assets.Scripts.Vallelio;

namespace Assets.Scripts.Purchasing
{
	public class IAPServer : MonoBehaviour
	{
		[SerializeField]
		private ProductCategories categories;

		[SerializeField]
		private PurchaseDatabase database;

		private void HandleEquipped(NetworkMessage netMsg)
		{
			var message = netMsg.ReadMessage<EquippedMessage>();
			var equips = new Dictionary<ProductCategory, string>();

			// One receipt per category, in the order of the categories.
			for (int i = 0; i < message.Receipts.Length; ++i)
			{
				equips.Add(categories[i], message.Receipts[i].productId);
			}

			GameManager.Instance.AddConnectionEquipment(netMsg.conn, equips);
		}

		private void Start()
		{
			NetworkServer.RegisterHandler(54, HandleEquipped);
		}
	}
}
