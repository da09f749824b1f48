using Assets.Scripts.Purchasing;
using Assets.Scripts.SceneElements;
using Assets.Scripts.Vallelio;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts.Store
{
    /// <summary>
    /// One store entry. It tracks ownership and equip status and shows the buy, equip or equipped
    /// panel to match.
    /// </summary>
    public class StoreItem : MonoBehaviour
    {
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string ItemName
        {
            get { return nameUi.text; }
            set { nameUi.text = value; }
        }

        public Sprite Icon
        {
            get { return iconUi.sprite; }
            set { iconUi.sprite = value; }
        }

        public bool Owned
        {
            get { return owned; }
            set { owned = value; }
        }

        public UnityEngine.Purchasing.Product Product
        {
            get
            {
                return product;
            }
        }

        public ProductCategory Category
        {
            get { return category; }
            set { category = value; }
        }

        public void SetEquipped(bool equip)
        {
            if (owned)
            {
                // Equips only when the item currently shows Equip and equip is true. Every other
                // call, including any call with false, ends in the equip state.
                bool shouldEquip = status == StoreItemStatuses.equip && equip;
                equipUi.SetActive(!shouldEquip);
                equippedUi.SetActive(shouldEquip);

                status = shouldEquip ? StoreItemStatuses.equipped : StoreItemStatuses.equip;

                // If this is equipped, update the manager
                if (status == StoreItemStatuses.equipped)
                {
                    // Only a newly equipped item reports to Equipment. Unequipping sends nothing.
                    Equipment.Instance.SelectEquipment(category, id);
                }
            }
        }

        // Scene changes require starting from a clean slate, so clear any existing elements
        // and wait for the scene to load before attempting to finalise the purchase
        public void SceneChangePurchase(Scene scene, LoadSceneMode mode)
        {
            // Unsubscribe first so the purchase runs once, not on every later scene load.
            SceneManager.sceneLoaded -= SceneChangePurchase;
            Purchase();
        }

        public void Purchase()
        {
            IAPStore.Instance.Purchase(id);
        }

        public void OnClick()
        {
            if (!Owned)
            {
                // We're sending the user to connect to a host. We need to change scenes
                // in the process, as a client won't check the status of their items
                // before connecting. So upon connection it will be checked in the
                // form of their status
                if (HotNetworkManager.Instance.IsClientConnected())
                {
                    // Subscribe before disconnecting so the purchase runs after the scene load
                    // that the disconnect leads to.
                    SceneManager.sceneLoaded += SceneChangePurchase;
                    SceneElements.SceneElements.Clear();

                    HotNetworkManager.Instance.client.connection.Disconnect();
                }
                else
                {
                    // If we're in offline mode we can simply make the purchase, because
                    // our status will be updated on scene change.
                    if (product.availableToPurchase)
                    {
                        Purchase();
                    }
                }
            }

            else
            {
                // Owned items act only while showing Equip. Clicking an equipped item does
                // nothing.
                if (status == StoreItemStatuses.equip)
                {
                    StoreManager.Instance.SetEquipped(category, this);
                }
            }
        }

        /// <summary>
        /// For any owned/status pair, exactly one of the three panels is shown.
        /// </summary>
        private void UpdateUI()
        {
            buyUi.SetActive(!owned);
            equipUi.SetActive(owned && status == StoreItemStatuses.equip);
            equippedUi.SetActive(owned && status == StoreItemStatuses.equipped);
        }

        public void CheckEquipped()
        {
            if (owned)
            {
                // Reset to equip first so the OnClick below takes the equip path when this item is
                // the saved selection.
                status = StoreItemStatuses.equip;

                var equipment = Equipment.Instance.GetEquipment();

                if (equipment[category] == id)
                {
                    OnClick();
                }
            }

            UpdateUI();
        }

        public void OnPurchase()
        {
            // Ownership is re-read from the product's receipt rather than assumed.
            owned = product.hasReceipt;
            CheckEquipped();
        }

        /// <summary>
        /// Must run before CheckEquipped, which reads category, id and owned. The id comes from the
        /// product definition, which is the same key StoreManager maps items by.
        /// </summary>
        public void Init(ProductCategory category, UnityEngine.Purchasing.Product product, ObvitecProductDefinition definition)
        {
            this.category = category;
            this.product = product;
            iconUi.sprite = definition.Icon;
            owned = product.hasReceipt;
            nameUi.text = definition.IapName;
            priceUi.text = product.metadata.localizedPriceString;
            id = product.definition.id;
        }

        [SerializeField]
        private Text nameUi;

        [SerializeField]
        private Text priceUi;

        [SerializeField]
        private Image iconUi;

        [SerializeField]
        private GameObject buyUi;

        [SerializeField]
        private GameObject equipUi;

        [SerializeField]
        private GameObject equippedUi;

        private UnityEngine.Purchasing.Product product;

        private enum StoreItemStatuses
        {
            equip,
            equipped
        }

        private StoreItemStatuses status;

        private string id;

        private bool owned;

        private ProductCategory category;
    }
}
