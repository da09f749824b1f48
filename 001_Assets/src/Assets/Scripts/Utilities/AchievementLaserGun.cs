/*
 * Counts player hits reported by the ProjectileScript on the same object while enabled. At the
 * third hit, and at each hit after it, it asks the associated player's AchievementManager to
 * unlock the laser-gun achievement.
 */
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.Weapons;
using Assets.Scripts.PlayerRelated;

namespace Assets.Scripts.Utilities
{
    public class AchievementLaserGun : NetworkBehaviour
    {
        int hits;

        void OnEnable()
        {
            GetComponent<ProjectileScript>().OnHitPlayer += OnHit;
        }

        void OnDisable()
        {
            GetComponent<ProjectileScript>().OnHitPlayer -= OnHit;
        }

        public void OnHit(GameObject hit)
        {
            hits++;

            if (hits >= 3)
                GetComponent<ProjectileScript>().AssociatedPlayer.GetComponent<AchievementManager>().UnlockAchievement("ACHIEVEMENT_ID_LASER_GUN");
        }
    }
}
