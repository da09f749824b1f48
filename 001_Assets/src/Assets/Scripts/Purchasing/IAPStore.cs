/*
 * Drives Unity IAP on the client. Start registers the fixed product ids, caches the network
 * manager and initializes purchasing with this object as listener. Once the store reports
 * initialization, the receipts of owned products are handed to Equipment and the product list is
 * fired through OnProductsLoaded for loaders waiting on it. Each completed purchase is also
 * recorded in Equipment and forwarded to StoreManager once that exists. On a client-only
 * connection, the play button is wired to send the equipped receipts to the server as message 54.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Assets.Scripts.Vallelio;
using Assets.Scripts.Store;
using Assets.Scripts.SceneElements;
using Assets.Scripts.Utilities;

namespace Assets.Scripts.Purchasing
{
	/// <summary>
	/// THIS CLASS IS CURRENTLY NOT USING THE ASSET BUNDLE IAPS, BUT THE HARDCODED ID's!
	/// </summary>
	public class IAPStore : MonoBehaviour, IStoreListener
	{
		[SerializeField]
		private SceneElementReference playButtonRef;

		[SerializeField]
		private string assetBundleServer;

		[SerializeField]
		private Equipment equipment;

		public OneTimeEvent<List<Product>> OnProductsLoaded = new OneTimeEvent<List<Product>>();

		private HotNetworkManager manager;

		[SerializeField]
		private IStoreController controller;

		private IExtensionProvider extensions;

		private bool purchasesInitialized;

		public static IAPStore Instance
		{
			get; private set;
		}

		private void ClientConnect(NetworkConnection networkConnection)
		{
			// A host or server does not send receipts to itself, so only pure clients hook the
			// play button.
			if (NetworkServer.active)
			{
				return;
			}

			SceneElements.SceneElements.Get(playButtonRef).GetComponent<Button>().onClick.AddListener(SendReceiptsToServer);
		}

		public void SendReceiptsToServer()
		{
			var message = new EquippedMessage(equipment.GetEquippedReceipts());
			// Message id 54 must match the handler IAPServer registers on the server side.
			manager.client.Send(54, message);
		}

		public void OnInitialized(IStoreController c, IExtensionProvider e)
		{
			Debug.Log("IAP Store initialized!");
			controller = c;
			extensions = e;
			// Any product that already has a receipt is stored before listeners are told the
			// catalogue is ready.
			equipment.AddReceipts(c.products.all);
			purchasesInitialized = true;
			OnProductsLoaded.Fire(controller.products.all.ToList());
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			Debug.LogError("Init failed: " + error);
		}

		public void Purchase(string productID)
		{
			// Calls made before OnInitialized has run are silently ignored.
			if (controller == null)
			{
				return;
			}

			controller.InitiatePurchase(productID);
		}

		public void RestorePurchases()
		{
			if (controller == null || extensions == null)
			{
				Debug.Log("RestorePurchases FAIL. Not initialized.");
				return;
			}

			if (Application.platform == RuntimePlatform.IPhonePlayer ||
				Application.platform == RuntimePlatform.OSXPlayer)
			{
				Debug.Log("RestorePurchases started ...");
				var apple = extensions.GetExtension<IAppleExtensions>();

				apple.RestoreTransactions((bool result) =>
				{
					// The first phase of restoration. If no more responses are received on ProcessPurchase then no purchases
					// are available to be restored.
					Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
				});
			}
			else
			{
				Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
			}
		}

		public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs e)
		{
			Debug.Log ("Processing purchase: " + e.purchasedProduct.definition.id);

			equipment.AddReceipts(new[] { e.purchasedProduct });

			// StoreManager may not exist yet, so the coroutine polls every frame until it does and
			// then reports the id.
			StartCoroutine(WaitForStore(e.purchasedProduct.definition.id));

			// Complete tells Unity IAP the purchase is finished; by this point the receipt has
			// already been saved by Equipment.
			return PurchaseProcessingResult.Complete;
		}

		private IEnumerator WaitForStore(string id)
		{
			while (StoreManager.Instance == null)
			{
				yield return null;
			}

			StoreManager.Instance.OnPurchase(id);
		}

		public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
		{
			Debug.LogError ("Purchase of " + i.definition.id + " failed: " + p);
		}

		private void Awake()
		{
			// The first instance keeps the static reference; later copies leave it unchanged.
			if (Instance != null) {
				return;
			}

			Instance = this;
		}

		private void Start()
		{
			manager = HotNetworkManager.Instance; // Save reference because we need it after manager is destroyed.
			manager.OnClientConnectEvent += ClientConnect;

			ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			// Twelve non-consumable ids in four groups. The text before the first underscore must
			// match a ProductCategory asset name for ProductDataLoader to place the product.
			builder.AddProduct("emote_animalemoji", ProductType.NonConsumable);
			builder.AddProduct("emote_emoji", ProductType.NonConsumable);
			builder.AddProduct("emote_emoticons", ProductType.NonConsumable);

			builder.AddProduct("skin_one", ProductType.NonConsumable);
			builder.AddProduct("skin_two", ProductType.NonConsumable);
			builder.AddProduct("skin_three", ProductType.NonConsumable);

			builder.AddProduct("tag_harambe", ProductType.NonConsumable);
			builder.AddProduct("tag_mvp", ProductType.NonConsumable);
			builder.AddProduct("tag_vip", ProductType.NonConsumable);

			builder.AddProduct("tag_team", ProductType.NonConsumable);
			builder.AddProduct("tag_pro", ProductType.NonConsumable);
			builder.AddProduct("tag_doge", ProductType.NonConsumable);

			UnityPurchasing.Initialize(this, builder);
		}
	}
}
