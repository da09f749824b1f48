/*
 * Counts player hits reported by the Pulse on the same object while enabled. At the fifth hit, and
 * at each hit after it, it asks the associated player's AchievementManager to unlock the pulse
 * achievement.
 */
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.Weapons;
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.Weapons.Types.Pulse;

namespace Assets.Scripts.Utilities
{
    public class AchievementPulse : NetworkBehaviour
    {
        int hits;

        void OnEnable()
        {
            GetComponent<Pulse>().OnHitPlayer += OnHit;
        }

        void OnDisable()
        {
            GetComponent<Pulse>().OnHitPlayer -= OnHit;
        }

        public void OnHit(GameObject hit)
        {
            hits++;

            if (hits >= 5)
                GetComponent<Pulse>().AssociatedPlayer.GetComponent<AchievementManager>().UnlockAchievement("ACHIEVEMENT_ID_PULSE");
        }

    }
}
