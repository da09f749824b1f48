/*
 * Downloads the asset bundle for each store product and hands the result to StoreManager. When the
 * client starts, it subscribes to IAPStore.OnProductsLoaded and keeps the fired product list. A
 * coroutine then fetches the IAP list JSON and starts one download per entry for the current
 * platform. Each bundle is cached by product id in a static map; its definition asset is loaded,
 * matched with the store's Product and passed to StoreManager once that exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;

using Assets.Scripts.Vallelio;
using Assets.Scripts.Store;

namespace Assets.Scripts.Purchasing
{
	public class ProductDataLoader : MonoBehaviour
	{
		[SerializeField]
		private IAPStore iaps;

		[SerializeField]
		private ProductCategories categories;

		[SerializeField]
		private string iapListUrl;

		[SerializeField]
		private string bundleUrl;

		/// <summary>
		/// Static, so bundles already loaded are reused by later instances instead of being
		/// downloaded again.
		/// </summary>
		private static Dictionary<string, KeyValuePair<ProductCategory, AssetBundle>> productToBundleMap;

		public static Dictionary<string, KeyValuePair<ProductCategory, AssetBundle>> ProductToBundleMap
		{
			get { return productToBundleMap; }
		}

		private List<Product> products;

		private void HandleProductData(NetworkMessage netMsg)
		{
		}

		public void OnHotStartClient()
		{
			products = new List<Product>();
			// Resetting the list here means the bundle coroutines only match products fired after
			// this client start.
			HotNetworkManager.Instance.client.RegisterHandler(53, HandleProductData);
			iaps.OnProductsLoaded.Event += LoadAssetBundles;
		}

		private void Awake()
		{
			if (productToBundleMap == null)
			{
				productToBundleMap = new Dictionary<string, KeyValuePair<ProductCategory, AssetBundle>>();
			}
		}

		private void Start()
		{
			HotNetworkManager.Instance.OnHotStartClient += OnHotStartClient;
		}

		private void LoadAssetBundles(List<Product> newProducts)
		{
			products.AddRange(newProducts);
			StartCoroutine(GetAssetBundles());
		}

		private IEnumerator GetAssetBundles()
		{
			var www = UnityWebRequest.Get(iapListUrl);

			yield return www.Send();

			if (www.isError)
			{
				Better.LogError(www.error);
				yield break;
			}

			if (string.IsNullOrEmpty(www.downloadHandler.text))
			{
				Better.Log("No bundle data returned from server.");
				yield break;
			}
			
			var datas = JsonUtility.FromJson<IapDataArray>(www.downloadHandler.text);

			string platformStr = string.Empty;

			// Src: http://docs.unity3d.com/ScriptReference/RuntimePlatform.html
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					platformStr = "Android";
					break;

				case RuntimePlatform.IPhonePlayer:
					platformStr = "iOS";
					break;

				case RuntimePlatform.WebGLPlayer:
					platformStr = "WebGL";
					break;
	            
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.WindowsPlayer:
					// The Windows editor and player share one bundle folder name; any other
					// unlisted platform ends the coroutine before any download.
					platformStr = "StandaloneWindows64";
					break;

				default:
					Better.LogError("Platform not supported for IAPs.");
					yield break;
			}
			
			foreach (var data in datas.iaps)
			{
				StartCoroutine(GetAssetBundle(platformStr, data));
			}
		}
		
		private IEnumerator GetAssetBundle(string platform, IapData data)
		{
			var productId = data.productId;
			string bundleAddress = Better.Format(bundleUrl, platform, productId);

			AssetBundle bundle = null;

			// The category is the text before the first underscore, compared without case, so
			// "skin_one" needs a category asset named skin; First throws when no category matches.
			var category = categories.First(c => c.name.ToLower() == productId.Split('_')[0].ToLower());

			if (category.Disabled)
			{
				yield break;
			}

			if (!productToBundleMap.ContainsKey(productId))
			{
				// Version and crc are passed to Unity's bundle download for caching and integrity
				// checking.
				var www = UnityWebRequest.GetAssetBundle(bundleAddress, data.version, data.crc);
				yield return www.Send();

				if (www.isError)
				{
					Better.LogError(www.error);
				}
				else
				{
					bundle = ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle;
					productToBundleMap.Add(productId, new KeyValuePair<ProductCategory, AssetBundle>(category, bundle));
				}
			}
			else
			{
				// Already cached: the bundle is reused without a request, still paired with the
				// category found above.
				bundle = productToBundleMap[productId].Value;
			}

			if (bundle != null)
			{
				// Make sure we can get the store to continue to the next step.
				while (products == null || products.Count == 0)
				{
					yield return 0;
				}

				ProcessAssetBundle(productId, category, bundle);
			}
			else
			{
				Better.Log("BUNDLE was null for product: %", productId);
			}
		}

		private void ProcessAssetBundle(string productID, ProductCategory category, AssetBundle bundle)
		{
			// The definition asset inside the bundle must be named exactly after the product id.
			var definition = bundle.LoadAsset<ObvitecProductDefinition>(productID);

			if (definition == null)
			{
				Debug.LogError("Unable to load bundle. =/");
				return;
			}

			if (definition.Disabled)
			{
				Better.Log("% was loaded but is disabled.", definition.IapName);
				return;
			}

			// Matching is by store id, so the id must also be registered with IAPStore's builder.
			var product = products.Find(p => p.definition.id == productID);

			if (product == null)
			{
				Better.LogError("PRODUCT was null for product: %. Make sure it is set in IAPStore until we have cloud catalog.", productID);
				return;
			}

			StartCoroutine(WaitForStore(product, category, definition));
		}

		private IEnumerator WaitForStore(Product product, ProductCategory category, ObvitecProductDefinition definition)
		{
			while (StoreManager.Instance == null)
			{
				yield return null;
			}

			StoreManager.Instance.AddProduct(product, category, definition);
		}
	}
}
