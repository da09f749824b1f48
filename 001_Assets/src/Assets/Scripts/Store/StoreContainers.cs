using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Store
{
    public class StoreContainers : MonoBehaviour
    {
        /// <summary>
        /// Only containers in this list are toggled, and at most one is left enabled.
        /// </summary>
        [SerializeField]
        private List<RectTransform> containers;

        public void AddContainer(RectTransform container)
        {
            containers.Add(container);
        }

        public void SetActiveContainer(RectTransform setActive)
        {
            // bail if the container doesn't exist
            if (!containers.Contains(setActive))
                return;

            // sets all containers to false, except for the provided container
            foreach (RectTransform container in containers)
            {
                container.gameObject.SetActive(container == setActive);
            }
        }
    }
}
