/*
 * Forwards StartServer to the HotNetworkManager assigned in the inspector.
 */
using UnityEngine;

namespace Assets.Scripts.Vallelio
{
    public class Server : MonoBehaviour
    {
        [SerializeField]
        private HotNetworkManager manager;

        public void StartServer()
        {
            manager.StartServer();
        }
    }
}
