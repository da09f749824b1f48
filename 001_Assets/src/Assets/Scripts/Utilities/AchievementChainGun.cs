/*
 * Counts chain kills reported by the ChainProjectile on the same object while enabled. From the
 * third kill on, each further kill asks the associated player's AchievementManager to unlock the
 * chain-gun achievement. The count belongs to this component alone.
 */
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.Weapons.Types.ChainShotPistol;
using Assets.Scripts.PlayerRelated;

namespace Assets.Scripts.Utilities
{
    public class AchievementChainGun : NetworkBehaviour
    {
        int kills;

        void OnEnable()
        {
            GetComponent<ChainProjectile>().OnKillChainTarget += OnKill;
        }

        void OnDisable()
        {
            GetComponent<ChainProjectile>().OnKillChainTarget -= OnKill;
        }

        public void OnKill()
        {
            kills++;

            if (kills >= 3)
                GetComponent<ChainProjectile>().AssociatedPlayer.GetComponent<AchievementManager>().UnlockAchievement("ACHIEVEMENT_ID_CHAIN_GUN");
        }
    }
}
