using System.Linq;
using Assets.Scripts.SessionPoints;
using Assets.Scripts.Stats.Data;
using Assets.Scripts.Vallelio;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Assets.Scripts.Stats
{
    public class StatLoader : NetworkBehaviour
    {
        /// <summary>
        /// Runs on the server. It charges the cost of each tier whose key matches statModifier and
        /// fits within points, then mirrors that tier to the clients.
        /// </summary>
        public void SetStatTier(string sessionId, int points, string statModifier)
        {
            foreach (var stat in masterList.List)
            {
                for (var tier = 0; tier < stat.Tiers.Count; tier++)
                {
                    if (stat.ToString(stat.Tiers[tier]) != statModifier || stat.GetCost(tier) > points) continue;
                    ServerSessionPointsManager.Instance.AddPoints(sessionId, -stat.GetCost(tier));
                    stats[stat] = tier;
                    RpcSetStatTier(stat.name, tier);
                }
            }
        }

        public float GetValue(Stat stat)
        {
            // Throws for a stat not in the master list. Awake seeds every listed stat at tier 0.
            return stat.GetValue(stats[stat]);
        }

        [ClientRpc]
        private void RpcSetStatTier(string statName, int tier)
        {
            /* We are sending id as the stat name, since different dotnet assemblies will
             * return different hashcodes for Stat. Send the name of the stat, and find the corresponding stat.
             * */
            Stat stat = masterList.List.FirstOrDefault(s => s.name == statName);

            stats[stat] = tier;
        }

        [SerializeField]
        private StatMasterList masterList;

        private Dictionary<Stat, int> stats;

        private void Awake()
        {
            // Initialise stats on server and all clients.
            stats = new Dictionary<Stat, int>();

            // Seeding on every peer lets GetValue work before any RPC arrives.
            foreach (var stat in masterList.List)
            {
                stats.Add(stat, 0);
            }
        }

    }
}
