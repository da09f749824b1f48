/*
 * Inspector-set settings for one store category: sidebar text and colour, a default prefab and a
 * disabled flag. ProductDataLoader skips bundles whose category is disabled.
 */
using UnityEngine;

namespace Assets.Scripts.Purchasing
{
    [CreateAssetMenu(menuName = "Data/Product Category")]
    public class ProductCategory : ScriptableObject
    {
        [SerializeField]
        private string sidebarText;

        [SerializeField]
        private Color sidebarColor;

        [SerializeField]
        private GameObject defaultPrefab;

		[SerializeField]
		private bool disabled;

        public GameObject DefaultPrefab { get { return defaultPrefab; } }

        public string SidebarText { get { return sidebarText; } }

        public Color SidebarColor { get { return sidebarColor; } }

	    public bool Disabled
	    {
		    get { return disabled; }
	    }
    }
}
