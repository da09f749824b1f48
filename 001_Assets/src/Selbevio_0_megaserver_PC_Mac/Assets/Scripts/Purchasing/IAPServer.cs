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
	}
}
