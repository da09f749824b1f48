/*
 * Builds one store sidebar tab and links it to a store container. Init copies its text and colour
 * from a product category and registers the tab with the container and sidebar managers. It also
 * hooks up the tab's button. OnClick then shows that container and highlights only this tab's
 * background. Items are kept sorted by name, and their transform order is rebuilt to match, with
 * the default item always moved to the front.
 */
using BetterUtil;
using System.Linq;
using System.Collections.Generic;
using Assets.Scripts.Purchasing;
using Assets.Scripts.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Store
{
    public class StoreSidebar : MonoBehaviour
    {
        public List<StoreItem> Items
        {
            get { return items; }
        }

        public RectTransform Container
        {
            get { return container; }
        }

        public RectTransform ContentContainer
        {
            get { return contentContainer; }
        }

        [SerializeField] private Text sidebarText;
        [SerializeField] private GameObject colorBackgroundGameObject;
        [SerializeField] private float sidebarBackgroundAlpha = 75f;
        private RectTransform container;
        private RectTransform contentContainer;
        private StoreContainers containerManager;
        private StoreSidebars sidebarManager;
        /// <summary>
        /// Created on the first AddItem, so it stays null until an item is added.
        /// </summary>
        private List<StoreItem> items;
        private Transform defaultItem;

        public void SetDefault(StoreItem item)
        {
            defaultItem = item.transform;
        }

        /// <summary>
        /// Expects SetDefault to have been called first, because the default item's transform is
        /// moved to the front after every insert.
        /// </summary>
        public void AddItem(StoreItem item)
        {
            if (items == null)
            {
                items = new List<StoreItem>();
            }
            items.Add(item);
            // OrderBy is a stable sort, so items with equal names keep the order they were added
            // in.
            items = items.OrderBy((i) => i.ItemName).ToList();
            // Moving each item to the end in sorted order makes the sibling order match the list,
            // for example B, A, C becomes A, B, C.
            foreach (StoreItem sortedItem in items)
            {
                sortedItem.transform.SetAsLastSibling();
            }
            defaultItem.SetAsFirstSibling();
        }

        public void SetEquipped(StoreItem equipItem)
        {
            foreach (StoreItem item in items)
            {
                item.SetEquipped(item == equipItem);
            }
        }

        public void OnClick()
        {
            containerManager.SetActiveContainer(container);
            sidebarManager.SetActiveBackground(colorBackgroundGameObject);
        }

        public void Init(StoreContainers containerManager, StoreSidebars sidebarManager, RectTransform container, ProductCategory category)
        {
            this.containerManager = containerManager;
            this.sidebarManager = sidebarManager;
            this.container = container;
            // The scrolling content is not the container itself but the object that the
            // container's GameObjectReference points to.
            contentContainer = (RectTransform)container.GetComponent<GameObjectReference>().Reference.transform;
            Color tempColor = category.SidebarColor;
            sidebarText.text = category.SidebarText;
            sidebarText.color = tempColor;
            // The serialized alpha is on a 0–255 scale, so the default of 75 becomes about 0.29
            // for the background. The label keeps the category colour's own alpha.
            tempColor.a = sidebarBackgroundAlpha / 255f;
            colorBackgroundGameObject.GetComponent<Image>().color = tempColor;
            containerManager.AddContainer(container);
            sidebarManager.AddSidebar(colorBackgroundGameObject);
            GetComponent<Button>().onClick.AddListener(OnClick);
        }
    }
}
