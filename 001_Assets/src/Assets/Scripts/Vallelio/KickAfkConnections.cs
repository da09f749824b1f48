/*
 * Disconnects server connections that have gone kickAfterSeconds with no live player object and no
 * keep-alive, checking every checkInterval seconds. Keep-alives refresh a per-connection
 * timestamp, and server disconnect events drop the entry.
 */
using System.Collections.Generic;
using System.Linq;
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

        // The time since which each connection has had no player and sent no keep-alive.
        private Dictionary<NetworkConnection, float> connectionAfkTime;

        public static KickAfkConnections Instance { get; private set; }

        private void Awake()
        {
            // The last Awake becomes Instance; MenuKeepAlive forwards keep-alives through it.
            Instance = this;
            connectionAfkTime = new Dictionary<NetworkConnection, float>();
        }

        private void Start()
        {
            HotNetworkManager.Instance.OnServerDisconnectEvent += conn => connectionAfkTime.Remove(conn);
            InvokeRepeating("Check", checkInterval, checkInterval);
        }

        public void KeepAlive(NetworkConnection conn)
        {
            connectionAfkTime[conn] = Time.time;
        }

        private void Check()
        {
            foreach (var conn in NetworkServer.connections.Where(c => c != null).ToArray())
            {
                float afkSince;
                // Having a live player, or being seen for the first time, resets the timestamp, so
                // a new connection gets a full grace period. With kickAfterSeconds 10 and a last
                // reset at 100s, the first check at or after 110s disconnects it.
                if (conn.playerControllers.Any(p => p.gameObject != null) || !connectionAfkTime.TryGetValue(conn, out afkSince))
                    connectionAfkTime[conn] = Time.time;
                else if (Time.time - afkSince >= kickAfterSeconds)
                {
                    Debug.Log("Kicking afk connection " + conn.connectionId);
                    conn.Disconnect();
                }
            }
        }

    }
}
