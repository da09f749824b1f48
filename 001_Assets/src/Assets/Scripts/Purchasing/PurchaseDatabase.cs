/*
 * Component holding an inspector-set query interval, the category list and a products-loaded
 * event, with a static Instance property that is read-only outside the class.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Purchasing;

namespace Assets.Scripts.Purchasing
{
    public class PurchaseDatabase : MonoBehaviour
    {
        [SerializeField]
        private float queryInterval;

        [SerializeField]
        private ProductCategories categories;

        [SerializeField]
        private UnityEvent onProductsLoaded;
		
		public static PurchaseDatabase Instance { get; private set; }
	}
}
