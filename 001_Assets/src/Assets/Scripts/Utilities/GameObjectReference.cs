/*
 * Holds one editor-assigned GameObject and exposes it read-only through Reference.
 */
using UnityEngine;

namespace Assets.Scripts.Utilities
{
    public class GameObjectReference : MonoBehaviour
    {
        [SerializeField]
        private GameObject reference;

        public GameObject Reference { get { return reference; } }
    }
}
