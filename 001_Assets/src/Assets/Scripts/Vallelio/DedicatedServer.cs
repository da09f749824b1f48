/*
 * Starts the Server component on this object when it wakes on any platform except WebGL, and holds
 * inspector references for the server setup.
 */
using Assets.Scripts.ServerChecklist;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace Assets.Scripts.Vallelio
{
    public class DedicatedServer : MonoBehaviour
    {

        [SerializeField]
        private string serverConfigFilename;

        [SerializeField]
        private HotNetworkManager manager;

        [SerializeField]
        private GameObject menu;

        [SerializeField]
        private bool forceWebSockets;

        [SerializeField]
        private float connectDelay;

        [SerializeField]
        private UnityEvent onWebsyncConnect;

        [SerializeField]
        private Checklist checklist;

        public static bool Console { get; private set; }

        private void Awake()
        {
            // Any non-WebGL build needs a Server component on the same object, or this call fails
            // with a null reference.
            if (Application.platform != RuntimePlatform.WebGLPlayer)
                GetComponent<Server>().StartServer();
        }

        private void Create()
        {
        }

    }
}
