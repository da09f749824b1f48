using UnityEngine;
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.PlayerRelated.Control;
using System;
using Assets.Scripts.Weapons;

namespace Assets.Scripts.Experience
{
    /// <summary>
    /// Represents the progress of the player
    /// With this reference you can get 
    /// 	The player level cap(highest exp such that the player will be stuck at that level until they get a kill)
    /// 	The rank of a player by giving the players exp 
    /// This class is a scriptable object so it can be created in a menu and referenced in others
    /// </summary>
    [CreateAssetMenu(menuName = "Data/ExperienceChart")]
    public class ExperienceChart : ScriptableObject
    {
        /// <summary>
        /// The player prefab, used to count the weapons that make up the ranks
        /// </summary>
        [SerializeField]
        private GameObject playerPrefab;

        /// <summary>
        /// The base amount of xp a player needs to get the second starter level
        /// </summary>
        [SerializeField]
        private int baseXp;

        /// <summary>
        /// The max amount of xp needed to get to the end
        /// </summary>
        [SerializeField]
        private int maxXp;

        /// <summary>
        /// Controls the distribution of experience need to gain a level
        /// </summary>
        [SerializeField]
        private AnimationCurve xpCurve;

        /// <summary>
        /// The experience array of each rank. This controls the level cap and how much each level needs to gain exp
        /// The amount of xp needed gets harder and harder the more levels the player gets
        /// </summary>
        [SerializeField]
        private int[] rankExperienceChanges;

        /// <summary>
        /// lazy-initialise
        /// </summary>
        private bool validatedAtRuntime;

        /// <summary>
        /// Get the level/xp the player is capped at in comparison to their rank
        /// </summary>
        /// <param name="rank"></param>
        /// <returns></returns>
        public int GetLevelCap(int rank)
        {
            // On first runtime use, the chart is rebuilt from the prefab instead of using the
            // serialized array.
            ValidateAtRuntime();
            // level cap is sum(rankExperienceChanges[0 ... rank - 1])
            rank = Math.Min(rank, rankExperienceChanges.Length - 1);
            // Rank is capped at Length-1. With changes {100,150,200}, rank 2 gives 250, and so
            // does rank 5.
            int levelCap = 0;
            for (int i = 0; i < rank; ++i)
            {
                levelCap += rankExperienceChanges[i];
            }
            return levelCap;
        }

        /// <summary>
        /// Gets the xp required to reach the top level
        /// </summary>
        /// <returns></returns>
        public int GetTopGunLevelCap()
        {
            ValidateAtRuntime();

            // Same sum as GetLevelCap at the highest rank. The last entry is never counted.
            var capRank = rankExperienceChanges.Length - 1;

            var levelCap = 0;
            for (int i = 0; i < capRank; ++i)
            {
                levelCap += rankExperienceChanges[i];
            }
            return levelCap;
        }

        /// <summary>
        /// Gets the rank an xp will give from the given exp
        /// </summary>
        /// <param name="playersExperience"></param>
        /// <returns></returns>
        public int GetRank(int playersExperience)
        {
            ValidateAtRuntime();
            // get the highest player count such that playerXp >= experienceChanges[0 ... index - 1]

            int rank = 1;
            // With {100,150,200}: 99 xp is rank 1, 100 is rank 2, 250 is rank 3, and 450 would
            // reach 4 but is clamped to 3.
            int currentTierXp = 0;
            foreach (int increment in rankExperienceChanges)
            {
                currentTierXp += increment;
                if (playersExperience >= currentTierXp)
                {
                    ++rank;
                }
                else
                {
                    break;
                }
            }

            // Ranks run from 1 to Length. An empty chart returns 0.
            if (rank > rankExperienceChanges.Length)
            {
                rank = rankExperienceChanges.Length;
            }

            return rank;
        }

        /// <summary>
        /// If the player has reached the mystery box rank
        /// </summary>
        /// <param name="rank"></param>
        /// <returns></returns>
        public bool IsAtMysteryBoxStage(int rank)
        {
            ValidateAtRuntime();
            // The mystery box stage is the highest rank, which equals the entry count.
            if(rank != rankExperienceChanges.Length)
                return false;

            return true;
        }

        private void ValidateAtRuntime()
        {
            if (validatedAtRuntime)
            {
                // we've already validated the experience chart at runtime, we're safe to use it
                return;
            }

            // Set before rebuilding, so a failed rebuild is not retried.
            validatedAtRuntime = true;
            OnValidate();
        }


        /// <summary>
        /// Also runs in the editor when values change, overwriting the inspector array.
        /// </summary>
        private void OnValidate()
        {
            //Generate the upgrade cost based on the weapon array count
            var weaponCount = playerPrefab.GetComponent<GunManager>().GetWeaponCount();
            rankExperienceChanges = new int[weaponCount];

            // The curve is sampled at 0, 1/n, and so on up to (n-1)/n, never at 1. With 4 weapons:
            // 0, 0.25, 0.5, 0.75.
            var intervalUnit = 1f / weaponCount;
            var curInterval = 0f;

            //Each rank gets the distribution from the curve plus the additive base xp
            for (int i = 0; i < rankExperienceChanges.Length; i++)
            {
                var distribution = xpCurve.Evaluate(curInterval);
                var distMax = maxXp * distribution;
                // Truncates. baseXp 50, maxXp 1000 and a curve value of 0.25 give 300.
                var rankXp = (int)(baseXp + distMax);
                rankExperienceChanges[i] = rankXp;
                curInterval += intervalUnit;
            }
        }
    }
}
