/*
 * In Awake, destroys, rather than deactivates, every non-null listed GameObject when a server is
 * active. Without a running server the objects remain.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Utilities
{
    public class DisableOnServer : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] disable;

        void Awake()
        {
            if (NetworkServer.active)
            {
                foreach (GameObject go in disable)
                {
                    if (go != null)
                    {
                        Destroy(go);
                    }
                }
            }
        }
    }
}
