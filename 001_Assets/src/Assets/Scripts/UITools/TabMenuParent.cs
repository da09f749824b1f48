/*
 * Tracks the selected tab and broadcasts each selection through a private event to every
 * registered TabMenuChild. RaiseOnClick updates the current tab before notifying. Awake sets the
 * default before the children register in Start, so the default's content shows at once.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.UITools
{
    public class TabMenuParent : MonoBehaviour
    {
        public TabMenuChild CurrentTab
        {
            get { return currentTab; }
        }

        [SerializeField]
        private TabMenuChild defaultTab;

        private TabMenuChild currentTab;

        private event Action<TabMenuChild> OnClick;

        public void RaiseOnClick(TabMenuChild child)
        {
            currentTab = child;

            if (OnClick != null)
                OnClick(child);
        }

        public void Register(TabMenuChild child)
        {
            OnClick += child.OnClick;
            child.OnClick(currentTab);
        }

        public void Unregister(TabMenuChild child)
        {
            OnClick -= child.OnClick;
        }

        void Awake()
        {
            // A null defaultTab leaves every tab's content hidden until a click.
            currentTab = defaultTab;
        }
    }
}
