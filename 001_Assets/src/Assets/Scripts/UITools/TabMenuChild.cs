/*
 * A tab that shows its content only while it is the selected tab of the TabMenuParent on its
 * direct parent transform. Awake hides the content and labels the tab with the GameObject name.
 * Start registers with the parent, which immediately reports the current tab, and clicks reach
 * every tab through the parent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UITools
{
    public class TabMenuChild : MonoBehaviour
    {
        [SerializeField]
        private GameObject content;

        [SerializeField]
        private Text tabText;

        private TabMenuParent parent;

        public void OnClick(TabMenuChild child)
        {
            content.SetActive(child == this);
        }

        public void OnClickThis()
        {
            parent.RaiseOnClick(this);
        }

        void Awake()
        {
            parent = transform.parent.GetComponent<TabMenuParent>();

            if (tabText != null)
            {
                tabText.text = name;
            }

            OnClick(null);
        }

        void Start()
        {
            parent.Register(this);
        }

        void OnDestroy()
        {
            parent.Unregister(this);
        }
    }
}
