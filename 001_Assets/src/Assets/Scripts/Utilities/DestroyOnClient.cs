/*
 * In Awake, destroys each listed component when a network client is active, then clears the list
 * in every case so it holds no references. Destroy takes effect at the end of the frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Utilities
{
    public class DestroyOnClient : MonoBehaviour
    {
        [SerializeField]
        private List<Component> toDestroy;

        void Awake()
        {
            if (NetworkClient.active)
            {
                foreach (Component c in toDestroy)
                {
                    Destroy(c);
                }
            }

            toDestroy.Clear();
        }
    }

}
