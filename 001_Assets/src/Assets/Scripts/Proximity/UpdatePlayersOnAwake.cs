/*
 * Only stores inspector settings: a shared ProximitySetting asset, a layer mask, a buffer size
 * (default 20) and a player tag (default "Player").
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Proximity
{
    public class UpdatePlayersOnAwake : NetworkBehaviour
    {
        [SerializeField]
        private ProximitySetting setting;

        [SerializeField]
        private LayerMask layerMask;

        [SerializeField]
        private int nonAllocArraySize = 20;

        [SerializeField]
        private string playerTag = "Player";
    }
}
