/*
 * Handles "set-max-player-count", which sets NetworkManager.maxConnections. Start hooks client
 * connects so the new limit can be kept after the server has started.
 */
using System.Linq;
using Assets.Scripts.Vallelio;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Developer.RequestProcessors
{
    public class MaxPlayerCountProcessor : MonoBehaviour, RequestProcessor
    {
        public string Key { get { return "set-max-player-count"; } }

        private void Start()
        {
            HotNetworkManager.Instance.OnClientConnectEvent += RefuseOverLimit;
        }

        public string Process(System.Net.HttpListenerRequest request)
        {
            int count;
            if (!int.TryParse(request.QueryString["count"], out count))
                return "Invalid message. Must provide number.";

            // The count is not range-checked. With 0, every later connection is dropped.
            NetworkManager.singleton.maxConnections = count;
            return "OK";
        }

        // The transport's limit is fixed when the server starts: a connection past the current one is dropped.
        private void RefuseOverLimit(NetworkConnection conn)
        {
            // For example, with a limit of 10 and 10 connections, an 11th makes the non-null count
            // 11, and that new connection is dropped.
            if (NetworkServer.connections.Count(c => c != null) > NetworkManager.singleton.maxConnections)
                conn.Disconnect();
        }
    }
}
