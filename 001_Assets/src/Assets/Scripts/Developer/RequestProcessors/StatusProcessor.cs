/*
 * Answers the "get-status" request with a JSON snapshot of this server: the connection fields of
 * ServerData plus three rolling averages. Awake builds the averages, so it must run before any
 * sample arrives. OnEnable then hooks the log stream and Pinger's RTT event, and Update ends each
 * frame by feeding in the frame time and that frame's error count. Process only reads the current
 * averages and does no sampling of its own.
 */
using System;
using UnityEngine;
using System.Net;
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.Utilities;
using Assets.Scripts.Vallelio;

namespace Assets.Scripts.Developer.RequestProcessors
{
    public class StatusProcessor : MonoBehaviour, RequestProcessor
    {
        [SerializeField]
        private int ticksSamples;

        [SerializeField]
        private int errorsSamples;

        [SerializeField]
        private int rttSamples;

        private RollingAverage ticksAverage;
        private RollingAverage errorsAverage;
        private RollingAverage rttAverage;
        /// <summary>
        /// Count of error-level logs since the last Update; it is reset to zero there after being
        /// sampled.
        /// </summary>
        private int frameErrors;

        [Serializable]
        private class Status : ServerData
        {
            public float ticks;
            public float errors;
            public float rtt;
        }

        public string Key
        {
            get
            {
                return "get-status";
            }
        }

        private void Awake()
        {
            ticksAverage = new RollingAverage(ticksSamples, 0f);
            errorsAverage = new RollingAverage(errorsSamples, 0f);
            rttAverage = new RollingAverage(rttSamples, 0f);
        }

        private void OnEnable()
        {
            Application.logMessageReceived += LogMessageReceived;
            Pinger.OnClientRtt += ClientRtt;
        }

        private void OnDisable()
        {
            Application.logMessageReceived -= LogMessageReceived;
            Pinger.OnClientRtt -= ClientRtt;
        }

        private void LogMessageReceived(string condition, string stackTrace, LogType type)
        {
            // Anything other than Log or Warning counts, so Error, Assert and Exception messages
            // each add one.
            if (type != LogType.Log && type != LogType.Warning)
                frameErrors++;
        }

        private void ClientRtt(short latestRttMs)
        {
            rttAverage.AddSample(latestRttMs);
        }

        private void Update()
        {
            ticksAverage.AddSample(Time.deltaTime);
            errorsAverage.AddSample(frameErrors);
            // Reset after sampling so each sample holds one frame's errors; without it the average
            // would climb with the running total.
            frameErrors = 0;
        }

        public string Process(HttpListenerRequest request)
        {
            var manager = HotNetworkManager.Instance;
            return JsonUtility.ToJson(new Status
            {
                ip = request.LocalEndPoint.Address.ToString(),
                gamePort = manager.networkPort,
                playerCount = HotNetworkManager.GetNumPlayers(),
                maxPlayerCount = manager.maxConnections,
                name = Environment.MachineName,
                port = manager.networkPort,
                version = Application.version,
                ticks = ticksAverage.Average,
                errors = errorsAverage.Average,
                rtt = rttAverage.Average
            });
        }
    }
}
