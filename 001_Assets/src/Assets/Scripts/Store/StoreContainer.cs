/*
 * Exposes the scroll view of one category's store container so that closing the shop can reset it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Store
{
    public class StoreContainer : MonoBehaviour
    {
        public ScrollRect ScrollRect
        {
            get { return scrollRect; }
        }

        [SerializeField]
        private ScrollRect scrollRect;
    }
}
