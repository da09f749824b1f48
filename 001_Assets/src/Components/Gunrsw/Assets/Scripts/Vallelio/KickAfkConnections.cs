using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Vallelio
{
    public class KickAfkConnections : MonoBehaviour 
    {

        [SerializeField]
        private int kickAfterSeconds = 10;

        [SerializeField]
        private float checkInterval = 1f;

        private Dictionary<NetworkConnection, float> connectionAfkTime;

    }
}
