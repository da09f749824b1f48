/*
 * Maps each product category to the setter registered by its equipment component, so
 * OnEquipmentChange routes a new product id to that category.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Developer;
using Assets.Scripts.Purchasing;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace Assets.Scripts.PlayerRelated.Equipment
{
	public class PlayerEquipmentManager : NetworkBehaviour
	{
		[SerializeField]
		private ProductCategories categories;

		private Dictionary<ProductCategory, Action<string>> registry;

		public void Register(ProductCategory category, Action<string> onEquipped)
		{
			if (registry == null)
				registry = new Dictionary<ProductCategory, Action<string>>();

			// A second registration for the same category replaces the first.
			registry[category] = onEquipped;
		}

		public void OnEquipmentChange(ProductCategory category, string productId)
		{
			Action<string> onEquipped;
			// Categories with no registration are ignored.
			if (registry.TryGetValue(category, out onEquipped))
				onEquipped(productId);
		}
	}
}
