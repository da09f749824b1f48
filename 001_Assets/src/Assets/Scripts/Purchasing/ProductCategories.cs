/*
 * Ordered list of product categories, shared as an asset. A category's position in the list is the
 * slot index used by Equipment and by the receipts exchanged with the server.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Scripts.Purchasing
{
    [CreateAssetMenu(menuName = "Data/Product Categories")]
	public class ProductCategories : ScriptableObject, IEnumerable<ProductCategory>
	{
		[SerializeField]
        private List<ProductCategory> categories;

		IEnumerator<ProductCategory> IEnumerable<ProductCategory>.GetEnumerator()
		{
			return categories.GetEnumerator();
		}

        public ProductCategory this[int index]
        {
            get { return categories[index]; }
        }

		public System.Collections.IEnumerator GetEnumerator()
        {
		    return categories.GetEnumerator();
		}

        public int Count
        {
            get { return categories.Count; }
        }

        public byte IndexOf(ProductCategory category)
        {
            // checked turns a not-found result of -1, or any index above 255, into an
            // OverflowException.
            return checked((byte)categories.IndexOf(category));
        }

        public byte IndexOf(string categoryName)
        {
            // Matching ignores case. With no match, Find gives null, which is then passed on to
            // IndexOf.
            var category = categories.Find(c => string.Equals(c.name, categoryName, StringComparison.CurrentCultureIgnoreCase));
            return IndexOf(category);
        }
	}
}
