/*
 * Holds the sidebar background objects and keeps only one of them active. If SetActiveBackground
 * gets an object that is not in the list, every background is hidden.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Store
{
    public class StoreSidebars : MonoBehaviour
    {
        [SerializeField] private List<GameObject> sidebars;

        public void AddSidebar(GameObject sidebar)
        {
            sidebars.Add(sidebar);
        }

        public void SetActiveBackground(GameObject setActive)
        {
            foreach (GameObject sidebar in sidebars)
            {
                sidebar.SetActive(sidebar == setActive);
            }
        }
    }
}
