/*
 * Read-only accessors over a NetworkIdentity and a ProximityViewer assigned in the inspector;
 * nothing here sets or checks them.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Proximity
{
    public class IdentityProxy : MonoBehaviour
    {
        [SerializeField]
        private NetworkIdentity id;

        [SerializeField]
        private ProximityViewer viewer;

        public NetworkIdentity Identity
        {
            get { return id; }
        }

        public ProximityViewer Viewer
        {
            get { return viewer; }
        }
    }
}
