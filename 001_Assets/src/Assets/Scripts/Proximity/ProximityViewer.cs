/*
 * Holds inspector settings for a proximity check: a layer mask, a shared ProximitySetting asset,
 * an update rate, a player tag, a blind-on-destroy flag and a buffer size (default 50).
 */
using Assets.Scripts.Proximity;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Proximity
{
    public class ProximityViewer : NetworkBehaviour
    {
        [SerializeField]
        private LayerMask layerMask;

        [SerializeField]
        private ProximitySetting setting;

        [SerializeField]
        private float updateRate;

        [SerializeField]
        private string playerTag;

        [SerializeField]
        private bool blindOnDestroy = false;

        [SerializeField]
        private int nonAllocArraySize = 50;
    }
}
