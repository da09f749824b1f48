/*
 * Measures round-trip time for the local player over UNET. The client sends a numbered CmdPing
 * every interval and stores the send time. The server passes on the last reported RTT through
 * OnClientRtt and replies with RpcPing and the player count. The client works out the RTT from the
 * stored time, updates PingDisplay, and adds the sample to a rolling average reported through
 * OnAveragePing. That event also sends the average to analytics at most once per
 * analyticsInterval.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Networking;
using Assets.Scripts.Utilities;
using Assets.Scripts.Vallelio;

namespace Assets.Scripts.Developer
{
    public class Pinger : NetworkBehaviour
    {
        [SerializeField] private float interval;
        [SerializeField] private int averageSamples;
        [SerializeField] private float startAverage;
        [SerializeField] private float pingTimeout;

        public event Action<float> OnAveragePing;

        public static event Action<short> OnClientRtt;

        [SerializeField] private float analyticsInterval;
        private float analyticsNext;

        [ClientCallback]
        private IEnumerator Start()
        {
            if (!NetworkClient.active)
                yield break;

            if (!isLocalPlayer)
                yield break;

            // The starting average is reported at once, so listeners have a value before the first
            // reply.
            average = new RollingAverage(averageSamples, startAverage);
            if(OnAveragePing != null)
                OnAveragePing(startAverage);
            pings = new Dictionary<int, float>();

            analyticsNext = Time.time + analyticsInterval;

            while (isActiveAndEnabled)
            {
                yield return new WaitForSeconds(interval);

                Ping();
            }
        }

        private float nextPingMin;
        private Dictionary<int, float> pings;
        private int currentPing;
        private int latestReceived = -1;
        private float latestReceivedRtt;

        private RollingAverage average;

        private void Ping()
        {
            // Ping ids increase by one per send, which lets RpcPing tell newer replies from older
            // ones.
            int id = currentPing++;
            pings.Add(id, Time.time);
            // The last RTT goes from seconds to whole milliseconds in a short, so 0.0834 s is sent
            // as 83. The short holds values up to 32767 ms.
            CmdPing(id, (short)Mathf.RoundToInt(latestReceivedRtt * 1000));
        }


        [Command]
        private void CmdPing(int id, short latestRttMs)
        {
            // OnClientRtt is static, so a server listener hears the RTT reported by every player.
            if (OnClientRtt != null)
                OnClientRtt(latestRttMs);
            RpcPing(id, HotNetworkManager.GetNumPlayers());
        }

        [ClientRpc]
        private void RpcPing(int id, int players)
        {
            // The RPC reaches every client's copy of this player, but only the owning client has a
            // pings table.
            if (!isLocalPlayer || pings == null)
                return;

            float startTime;
            if (!pings.TryGetValue(id, out startTime))
                return;

            // A reply that arrives after a newer one is dropped, so the display never goes back to
            // an older sample. If replies for 5 and then 4 arrive, 4 is ignored.
            if (id <= latestReceived)
            {
                return;
            }
            latestReceived = id;
            latestReceivedRtt = Time.time - startTime;

            PingDisplay.Ping = latestReceivedRtt * 1000;
            PingDisplay.PlayerCount = players;

            average.AddSample(latestReceivedRtt);
            if (OnAveragePing != null)
                OnAveragePing(average.Average);
        }

        void AnalyticsAveragePing(float ping)
        {
            if (Time.time > analyticsNext)
            {
                // The next time moves forward by a fixed step. With an interval of 60, a next time
                // of 60 and a first sample at 200, events fire on the next few samples until the
                // next time passes 200.
                analyticsNext += analyticsInterval;
                Analytics.CustomEvent("averagePing", new Dictionary<string, object>
                {
                    {"ping", ping * 1000}
                });
            }
        }

        void OnEnable()
        {
            // The handler is added on enable and removed on disable, so enabling again does not
            // subscribe it twice.
            OnAveragePing += AnalyticsAveragePing;
        }

        void OnDisable()
        {
            OnAveragePing -= AnalyticsAveragePing;
        }
    }
}
