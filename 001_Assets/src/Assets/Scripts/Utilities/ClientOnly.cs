/*
 * At Start, deactivates the object whenever a server is running, including on a host.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Utilities
{
    public class ClientOnly : MonoBehaviour
    {
        void Start()
        {
            gameObject.SetActive(!NetworkServer.active);
        }

    }
}
