/*
 * Builds and owns the client-side store interface and keeps it alive across scene loads. Awake
 * creates a container, a sidebar and an owned default item for every enabled category, then
 * records each sidebar by category. AddProduct later places purchasable products under the
 * matching sidebar. idToItemMap routes purchase results to their item by product id, and
 * SetEquipped hands equipping to the category's sidebar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

using Assets.Scripts.Purchasing;

namespace Assets.Scripts.Store
{
    public class StoreManager : MonoBehaviour
    {
        public event Action OnStoreClosed;

        public static StoreManager Instance { get; private set; }

        public List<StoreContainer> StoreContainers { get { return storeContainers; } }

        public void RaiseOnStoreClosed()
        {
            // With no subscribers the event is null, so it is checked before being invoked.
            if (OnStoreClosed != null)
                OnStoreClosed();
        }

        public void RestorePurchases()
        {
            IAPStore.Instance.RestorePurchases();
        }

        public void SetEquipped(ProductCategory category, StoreItem item)
        {
            // A category skipped as disabled in Awake has no entry, and the indexer throws for it.
            StoreSidebar sidebar = categoryToSidebarMap[category];
            sidebar.SetEquipped(item);
        }

        public void OnPurchase(string id)
        {
            if (idToItemMap.ContainsKey(id))
            {
                idToItemMap[id].OnPurchase();
            }
        }

        public void AddProduct(UnityEngine.Purchasing.Product product, ProductCategory category, ObvitecProductDefinition definition)
        {
            StoreSidebar sidebar;
            // A product is dropped when its category has no sidebar, either because the category
            // was disabled or because its sidebar object has been destroyed.
            if (!categoryToSidebarMap.TryGetValue(category, out sidebar) || sidebar == null)
            {
                return;
            }

            if (idToItemMap == null)
            {
                idToItemMap = new Dictionary<string, StoreItem>();
            }

            // A product id already present is not added again, so repeated calls for one product
            // make no second item.
            if (idToItemMap.ContainsKey(product.definition.id))
            {
                return;
            }

            GameObject itemObject = Instantiate(itemPrefab, Vector2.zero, Quaternion.identity);
            StoreItem item = itemObject.GetComponent<StoreItem>();

            // Unlike the category objects in Awake, this reparenting keeps the item's world
            // position.
            itemObject.transform.SetParent(sidebar.ContentContainer);

            item.Init(category, product, definition);
            sidebar.AddItem(item);
            idToItemMap.Add(product.definition.id, item);

            item.CheckEquipped();
        }

        /// <summary>
        /// Runs the default item's equipped check one frame later, after this Awake has returned.
        /// </summary>
        private IEnumerator CheckEquipped(StoreItem item)
        {
            yield return null;
            item.CheckEquipped();
        }

        private void Awake()
        {
            // Returning here leaves Instance null on servers, so store buttons hide themselves.
            if (NetworkServer.active)
                return;

            // if we have one already, destroy this
            if (Instance != null)
            {
                // Another store already exists from an earlier load, so this copy's whole parent
                // hierarchy is removed.
                Destroy(transform.parent.gameObject);
                return;
            }

            // otherwise cache this
            idToItemMap = new Dictionary<string, StoreItem>();
            DontDestroyOnLoad(transform.parent.gameObject);

            categoryToSidebarMap = new Dictionary<ProductCategory, StoreSidebar>();

            // Only the first enabled category gets OnClick. For example, with categories A
            // (disabled), B and C, B's sidebar is selected.
            bool first = false;
            foreach (ProductCategory category in productCategories)
            {
                if (category.Disabled)
                {
                    continue;
                }

                GameObject container = Instantiate(containerPrefab);
                container.name = category.name;
                // Passing false keeps the prefab's local layout under the new parent.
                container.transform.SetParent(containerParent, false);
                storeContainers.Add(container.GetComponent<StoreContainer>());

                GameObject sidebar = Instantiate(sidebarPrefab);
                sidebar.name = category.name;
                sidebar.transform.SetParent(sidebarParent, false);
                StoreSidebar sidebarScript = sidebar.GetComponent<StoreSidebar>();
                sidebarScript.Init(containerManager, sidebarManager, container.transform as RectTransform, category);


                GameObject item = Instantiate(itemPrefab, Vector2.zero, Quaternion.identity);
                StoreItem itemScript = item.GetComponent<StoreItem>();

                itemScript.ItemName = defaultName;
                // The id is "default:" plus the category's string form, and the same string is its
                // key in idToItemMap below.
                itemScript.Id = "default:" + category;
                itemScript.Icon = defaultIcon;
                itemScript.Category = category;
                // Marked owned so the default item shows equip controls rather than a buy button.
                itemScript.Owned = true;

                item.transform.SetParent(sidebarScript.ContentContainer);
                sidebarScript.SetDefault(itemScript);
                sidebarScript.AddItem(itemScript);
                idToItemMap.Add("default:" + category, itemScript);

                // Because the item is owned, passing false leaves it unequipped, with status equip
                // and the equip control showing.
                itemScript.SetEquipped(false);
                StartCoroutine(CheckEquipped(itemScript));

                if (!first)
                {
                    first = true;
                    sidebarScript.OnClick();
                }
                categoryToSidebarMap.Add(category, sidebarScript);
            }

            restorePurchases.SetActive(false);

            // Assigned last, so Instance stays null until every category has been built.
            Instance = this;
        }

        [SerializeField]
        private string defaultName = "Default/None";

        [SerializeField]
        private StoreContainers containerManager;

        [SerializeField]
        private StoreSidebars sidebarManager;

        [SerializeField]
        private GameObject containerPrefab;

        [SerializeField]
        private GameObject sidebarPrefab;

        [SerializeField]
        private GameObject itemPrefab;

        [SerializeField]
        private Transform containerParent;

        [SerializeField]
        private Transform sidebarParent;

        [SerializeField]
        private Sprite defaultIcon;

        [SerializeField]
        private ProductCategories productCategories;

        private Dictionary<ProductCategory, StoreSidebar> categoryToSidebarMap;

        private Dictionary<string, StoreItem> idToItemMap;

        [SerializeField]
        private GameObject restorePurchases;

        /// <summary>
        /// Filled in Awake with one container per enabled category; StoreAnimation.CloseShop walks
        /// this list to reset scrolling.
        /// </summary>
        public List<StoreContainer> storeContainers;
    }
}
