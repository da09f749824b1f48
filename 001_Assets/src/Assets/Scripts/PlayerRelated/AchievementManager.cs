/*
 * Lets server code grant achievements through a networked player object. Each public method sends
 * a ClientRpc to every client's copy of that object. Only the copy owned by the local player
 * forwards the request to ObvitecPlayServices, so only the owning device reports it.
 */
using UnityEngine;
using UnityEngine.Networking;


namespace Assets.Scripts.PlayerRelated {
    public class AchievementManager : NetworkBehaviour {

        public void IncrementAchievement(string ID, int increment, int max) {
            RpcIncrementAchievement(ID, increment, max);
        }

        [ClientRpc]
        void RpcIncrementAchievement(string ID, int increment, int max) {
            if (isLocalPlayer) {
                ObvitecPlayServices.Instance.IncrementAchievement(ID, increment, max);
            }
        }

        public void UnlockAchievement(string ID) {
            RpcUnlock(ID);
        }

        [ClientRpc]
        void RpcUnlock(string ID) {
            if (isLocalPlayer) {
                ObvitecPlayServices.Instance.UnlockAchievement(ID);
            }
        }
    }
}
