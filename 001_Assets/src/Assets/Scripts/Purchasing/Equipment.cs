/*
 * Keeps track of which product the player has equipped in each product category, and of the store
 * receipts collected for owned products. Both records are persisted as JSON in PlayerPrefs. Start
 * loads or creates both records and must run before any other method, because every other method
 * reads the loaded arrays. The equipped array is indexed by position in the shared
 * ProductCategories asset, so slot i always belongs to categories[i]. Every change goes through
 * Save, which rewrites both keys.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Purchasing
{
	/// <summary>
	/// This is here only because Unity's JSON serialization can't handle array data natively.
	/// </summary>
	[Serializable]
	public class StringArray
	{
		public string[] strings;
	}
	
	[Serializable]
	public class ProductIdReceipt
	{
		public string productId;

		public string receipt;

		public ProductIdReceipt(string productId, string receipt)
		{
			this.productId = productId;
			this.receipt = receipt;
		}
	}

	[Serializable]
	public class ProductIdReceiptArray
	{
		public ProductIdReceipt[] mapping;
	}
	
	public class Equipment : MonoBehaviour
	{
		[SerializeField]
		private string equippedKey;

		[SerializeField]
		private string receiptKey;

		[SerializeField]
		private ProductCategories categories;

		private StringArray equipped;

		private ProductIdReceiptArray productIdToReceipt;

		private void Start()
		{
			string json = string.Empty;

			if (PlayerPrefs.HasKey(equippedKey))
			{
				json = PlayerPrefs.GetString(equippedKey);
				if (!string.IsNullOrEmpty(json))
				{
					equipped = JsonUtility.FromJson<StringArray>(json);
					// Resizing keeps saved slots aligned with the current category list. With 3
					// saved slots and 4 categories, the fourth slot becomes null; when categories
					// shrink, the extra saved slots are dropped.
					Array.Resize(ref equipped.strings, categories.Count);
				}
				else
				{
					equipped = new StringArray { strings = new string[categories.Count] };
				}
			}
			else
			{
				equipped = new StringArray { strings = new string[categories.Count] };
			}

			if (PlayerPrefs.HasKey(receiptKey))
			{
				json = PlayerPrefs.GetString(receiptKey);
				if (!string.IsNullOrEmpty(json))
				{
					productIdToReceipt = JsonUtility.FromJson<ProductIdReceiptArray>(json);
				}
				else
				{
					productIdToReceipt = new ProductIdReceiptArray();
					productIdToReceipt.mapping = new ProductIdReceipt[0];
				}
			}
			else
			{
				productIdToReceipt = new ProductIdReceiptArray();
				productIdToReceipt.mapping = new ProductIdReceipt[0];
			}

			// Instance is set only after both records exist, so a caller that finds it non-null
			// can use it.
			Instance = this;
		}

		public static Equipment Instance
		{
			get; private set;
		}
		
		public Dictionary<ProductCategory, string> GetEquipment()
		{
			var dict = new Dictionary<ProductCategory, string>();

			for (int i = 0; i < categories.Count; ++i)
			{
				ProductCategory category = categories[i];
				string product = equipped.strings[i];
				dict.Add(category, product);
			}

			return dict;
		}

		public void SelectEquipment(ProductCategory category, string product)
		{
			// IndexOf casts with checked, so a category missing from the list (index -1) throws
			// OverflowException instead of writing a slot.
			var index = categories.IndexOf(category);
			equipped.strings[index] = product;
			Save();
		}

		public void AddReceipts(Product[] products)
		{
			foreach (var product in products)
			{
				// The lookup dictionary is rebuilt from the current mapping on each pass, so a
				// product repeated within the same batch is skipped after its first append.
				if (!product.hasReceipt || productIdToReceipt.mapping.ToDictionary(e => e.productId, e => e.receipt).ContainsKey(product.definition.id))
				{
					continue;
				}

				// The mapping grows by one element per new receipt: the old entries are copied and
				// the new one goes last.
				var productIdReceipts = new ProductIdReceipt[productIdToReceipt.mapping.Length + 1];

				for (int i = 0; i < productIdToReceipt.mapping.Length; ++i)
				{
					productIdReceipts[i] = productIdToReceipt.mapping[i];
				}

				productIdToReceipt.mapping = productIdReceipts;
				var newReceipt = new ProductIdReceipt(product.definition.id, product.receipt);
				productIdToReceipt.mapping[productIdToReceipt.mapping.Length - 1] = newReceipt;
			}

			Save();
		}

		public ProductIdReceipt[] GetEquippedReceipts()
		{
			// Returns one entry per equipped slot, in category order. A slot with nothing
			// equipped, or with no stored receipt, yields empty productId and receipt strings
			// rather than null.
			var receipts = new ProductIdReceipt[equipped.strings.Length];

			for (int i = 0; i < equipped.strings.Length; ++i)
			{
				string equippedProductId = equipped.strings[i];
				receipts[i] = new ProductIdReceipt(string.Empty, string.Empty);

				if (!string.IsNullOrEmpty(equippedProductId))
				{
					foreach (var idReceipt in productIdToReceipt.mapping)
					{
						if (idReceipt.productId == equippedProductId)
						{
							receipts[i].productId = idReceipt.productId;
							receipts[i].receipt = idReceipt.receipt;
							break;
						}
					}
				}
			}

			return receipts;
		}

		private void Save()
		{
			string json = JsonUtility.ToJson(equipped);
			PlayerPrefs.SetString(equippedKey, json);
			json = JsonUtility.ToJson(productIdToReceipt);
			PlayerPrefs.SetString(receiptKey, json);
			PlayerPrefs.Save();
		}
	}
}
