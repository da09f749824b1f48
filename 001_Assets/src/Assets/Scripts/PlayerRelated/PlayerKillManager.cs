/*
 * Counts a player's kills on the server and sends the new total to clients through RpcAddKill. On
 * the owning client, that RPC logs a kill analytics event with the current weapon and reports
 * achievements and a leaderboard score. Kills are not a synced variable, so OnSerialize writes
 * nothing and clients learn the count only from the RPC.
 */
using System;
using Assets.Scripts.Weapons;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

namespace Assets.Scripts.PlayerRelated
{
    public class PlayerKillManager : NetworkBehaviour
    {
        public event Action OnKill;

        /// <summary>
        /// Authoritative on the server. Clients overwrite their copy from each RpcAddKill.
        /// </summary>
        [SerializeField]
        private int kills;

        private GunManager gunManager;

        private static int kRpcRpcAddKill;

        private void Awake()
        {
            gunManager = GetComponent<GunManager>();
        }

        public int Kills { get { return kills; } }

        /// <summary>
        /// Server-side: increments, raises OnKill for local listeners, then sends the full total to
        /// clients.
        /// </summary>
        public void AddKill()
        {
            kills++;
            if (OnKill != null) OnKill();
            CallRpcAddKill(kills);
        }

        /// <summary>
        /// Takes the server's total instead of adding one, so each message carries the whole count.
        /// </summary>
        [ClientRpc]
        public void RpcAddKill(int kills)
        {
            this.kills = kills;
            // Every client stores the count. Analytics and achievements run only on the owning
            // client and only when a current weapon exists.
            if (gunManager == null || gunManager.CurrentWeapon == null || !isLocalPlayer) return;
            var event_name = "kill";
            var event_data = new System.Collections.Generic.Dictionary<string, object>();
            event_data.Add("weapon", gunManager.CurrentWeapon.WeaponName);
            Analytics.CustomEvent(event_name, event_data);
            if (isLocalPlayer)
            {
                // Each kill increments two achievements, unlocks a third, unlocks a fourth once
                // the count reaches 10, and posts the count as a leaderboard score.
                ObvitecPlayServices.Instance.IncrementAchievement("ACHIEVEMENT_ID_PLACEHOLDER_1", 1, 100);
                ObvitecPlayServices.Instance.IncrementAchievement("ACHIEVEMENT_ID_PLACEHOLDER_2", 1, 1000);
                ObvitecPlayServices.Instance.UnlockAchievement("ACHIEVEMENT_ID_PLACEHOLDER_3");
                if (kills >= 10) ObvitecPlayServices.Instance.UnlockAchievement("ACHIEVEMENT_ID_PLACEHOLDER_4");
                ObvitecPlayServices.Instance.SetScoreToLeaderBoard(kills, "LEADERBOARD_ID_PLACEHOLDER");
            }
        }

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Reads the count as a packed uint and casts it back to int, matching CallRpcAddKill.
        /// </summary>
        protected static void InvokeRpcRpcAddKill(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcAddKill called on server.");
                return;
            }
            ((PlayerKillManager)obj).RpcAddKill((int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Server-only. Writes the header, the RPC id, this object's netId and the count, then
        /// sends on channel 0.
        /// </summary>
        public void CallRpcAddKill(int kills)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcAddKill called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcAddKill);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)kills);
            SendRPCInternal(networkWriter, 0, "RpcAddKill");
        }

        static PlayerKillManager()
        {
            kRpcRpcAddKill = 1273824059;
            NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerKillManager), kRpcRpcAddKill, InvokeRpcRpcAddKill);
            NetworkCRC.RegisterBehaviour("PlayerKillManager", 0);
        }

        /// <summary>
        /// Returning false tells the networking layer there is no state to send for this component.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            return false;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }
    }
}
