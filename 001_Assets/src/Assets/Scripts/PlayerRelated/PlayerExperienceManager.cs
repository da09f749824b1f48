/*
 * Tracks a player's weapon-rank experience as network-synced state and turns it into gun upgrades
 * and UI. IntakeExperience adds points, asks ExperienceChart for the new rank and cap, and tells
 * GunManager to upgrade. Once the chart reports the mystery-box stage, it switches to fixed-size
 * intervals that each grant a random gun. Losses are clamped to the current level's floor. SyncVar
 * hooks keep the rank text and fill bar current on the local player. A separate component slows a
 * player by swapping a speed multiplier for a timed duration.
 */
using Assets.Scripts.Experience;
using Assets.Scripts.SceneElements;
using Assets.Scripts.Weapons;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Assets.Scripts.PlayerRelated
{
    /// <summary>
    /// Manages when the player should get new experience or lost experience.
    /// </summary>
    public class PlayerExperienceManager : NetworkBehaviour
    {
        [Header("Bar And UI")]
        [SerializeField] private SceneElementReference experienceBarReference;
        [SerializeField] private SceneElementReference gunRankReference;
        [SerializeField] private Transform experienceBar;
        [SerializeField] private Text gunRank;
        /// <summary>
        /// Each hook assigns its field itself, because UNET does not set a SyncVar on the client
        /// when a hook is declared.
        /// </summary>
        [SyncVar(hook = "OnRankChanged")]
        private int currentRank = 1;
        [SyncVar(hook = "OnExperienceChanged")]
        private int currentExperience;
        [SyncVar(hook = "OnCapChanged")]
        private int currentLevelCap;

        [Header("References")]
        [SerializeField] private ExperienceChart experienceChart;
        [SerializeField] private GunManager gunManager;

        [Header("Percentages")]
        [SerializeField] private bool loseOnDamage = true;
        [SerializeField] private int percentLostOnHit = 5;
        [SerializeField] private int percentLostOnDeath = 20;

        [SerializeField] private bool shouldMysteryBox = true;
        [SyncVar(hook = "OnPassedLastLevel")]
        private bool isPassedLastLevel = false;


        /// <summary>
        /// Experience between successive mystery-box rewards once the chart's last rank is passed.
        /// </summary>
        [SerializeField] private int nextBoxInterval = 500;

        private Image experienceBarImage;

        #region Properties

        public int PercentLostOnHit { get { return percentLostOnHit; } }

        public int PercentLostOnDeath { get { return percentLostOnDeath; } }

        public Guid ExpUuid { get; set; }

        #endregion 

        // Use this for initialization
        private void Start()
        {
            // Only the local player resolves and drives the shared scene UI; other instances leave
            // the bar and text fields unset.
            if (isLocalPlayer)
            {
                experienceBar = SceneElements.SceneElements.Get(experienceBarReference).transform;
                gunRank = SceneElements.SceneElements.Get(gunRankReference).GetComponent<Text>();
                experienceBarImage = experienceBar.GetComponent<Image>();

                // The text shows the rank but never more than the number of weapons, so ranks
                // beyond the last gun display the weapon count.
                if (currentRank < gunManager.GetWeaponCount())
                {
                    gunRank.text = string.Empty + currentRank;
                }
                else
                {
                    gunRank.text = string.Empty + gunManager.GetWeaponCount();
                }
            }

            // The cap is rebuilt on every instance from the synced rank, experience and mode flag.
            // For example, with a top cap of 1000, an interval of 500 and 2300 experience, the cap
            // steps 1500, 2000, 2500.
            if (isPassedLastLevel)
            {   
                currentLevelCap = experienceChart.GetTopGunLevelCap() + nextBoxInterval; //This should always be set to go to the first mystery box level appropriatly
                while (currentLevelCap < currentExperience) //Incase the player experience is greater, this will put him back in line
                {
                    currentLevelCap += nextBoxInterval;
                }
            }
            else
            {
                currentLevelCap = experienceChart.GetLevelCap(currentRank);
            }

            if (isLocalPlayer)
            {
                DisplayBar(currentExperience);
            }
        }

        public void IntakeExperience(int amount)
        {
            currentExperience += amount;

            // Below the cap nothing changes except the stored total.
            if (currentExperience < currentLevelCap)
            {
                return;
            }

            if (isPassedLastLevel)
            {
                //Every further interval gives a random weapon
                gunManager.GenerateRandomGunIndex();
            }
            else
            {
                // The rank comes from the total experience, so one large intake can skip several
                // ranks.
                currentRank = experienceChart.GetRank(currentExperience);
                gunManager.IncrementGun(currentRank);

                if (!shouldMysteryBox || !experienceChart.IsAtMysteryBoxStage(currentRank))
                {
                    currentLevelCap = experienceChart.GetLevelCap(currentRank);
                    return;
                }

                // Entering mystery-box mode restarts the cap at the top gun cap and lets the loop
                // below lift it past the current total.
                isPassedLastLevel = true;
                currentLevelCap = experienceChart.GetTopGunLevelCap();
            }

            // Example: cap 1000, interval 500, experience 1000 gives a next cap of 1500.
            while (currentLevelCap <= currentExperience)
            {
                currentLevelCap += nextBoxInterval;
            }
        }

        /// <summary>
        /// Returns the amount of exp that this player would lose - Results
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        public int CheckOnEmmisionLossAmount(int amount)
        {
            // In box mode the floor is the start of the current interval. With cap 1500 and
            // interval 500 the floor is 1000, so losing 300 from 1100 returns 100.
            if (shouldMysteryBox && isPassedLastLevel)
            {
                //return zero experience if the player is at current mystery level
                if (currentExperience - amount < currentLevelCap - nextBoxInterval)
                {
                    return currentExperience - (currentLevelCap - nextBoxInterval);
                }
                else //return amount
                {
                    return amount;
                }
            }
            else
            {
                //return total exp present in players currebt level
                int pointsRequiredForRank = GetPointsRequiredForRank();

                if (currentExperience - amount < pointsRequiredForRank)
                {
                    return currentExperience - pointsRequiredForRank;
                }
                else  //return amount
                {
                    return amount;
                }
            }
        }

        /// <summary>
        /// Subtracting the clamped amount stops experience at the current level floor instead of
        /// dropping the player a rank.
        /// </summary>
        public void LoseExperience(int amount)
        {
            currentExperience -= CheckOnEmmisionLossAmount(amount);
        }

        /// <summary>
        /// Only experience is reset; rank, cap and the box-mode flag keep their values.
        /// </summary>
        public void LoseAllExperience()
        {
            currentExperience = 0;
        }

        void OnRankChanged(int rank)
        {
            currentRank = rank;

            //Changes player level
            if (gunRank == null || gunManager == null)
            {
                return;
            }

            if (currentRank < gunManager.GetWeaponCount())
            {
                gunRank.text = string.Empty + currentRank;
            }
            else
            {
                gunRank.text = string.Empty + gunManager.GetWeaponCount();
            }
        }

        void OnExperienceChanged(int experience)
        {
            currentExperience = experience;

            if (!isLocalPlayer)
            {
                return;
            }

            // Every synced change submits the total as a leaderboard score.
            ObvitecPlayServices.Instance.SetScoreToLeaderBoard(currentExperience, "LEADERBOARD_ID_PLACEHOLDER");

            if (!isPassedLastLevel)
            {
                // The bar shows progress from the previous rank's cap to the current cap, not from
                // zero.
                int previousLevel = experienceChart.GetLevelCap(currentRank - 1);

                float value = (float)(experience - previousLevel) / (float)(currentLevelCap - previousLevel);

                // Equal caps with matching experience give 0/0, which is NaN. This becomes empty,
                // or full when the player holds the last weapon.
                if (float.IsNaN(value))
                {
                    value = 0.0f;
                    if (currentRank == gunManager.GetWeaponCount())
                        value = 1;
                }

                value = Mathf.Clamp(value, 0f, 1f);

                //Sets the experience
                if (experienceBar != null)
                {
                    experienceBarImage.fillAmount = value;
                }
            }
            else
            {
                // In box mode each interval fills the bar from empty, and its width is
                // nextBoxInterval.
                int previousLevel = currentLevelCap - nextBoxInterval;

                float value = (float)(experience - previousLevel) / (float)(currentLevelCap-previousLevel);
  
                if (float.IsNaN(value))
                {
                    value = 0.0f;
                }

                value = Mathf.Clamp(value, 0f, 1f);
                //Sets the experience
                if (experienceBar != null)
                {
                    experienceBarImage.fillAmount = value;
                }
            }
        }

        void OnCapChanged(int cap)
        {
            currentLevelCap = cap;
            // The bar's fraction depends on the cap, so a new cap redraws it with the current
            // experience.
            OnExperienceChanged(currentExperience);
        }

        void OnPassedLastLevel(bool truth)
        {
            isPassedLastLevel = truth;
        }

        /// <summary>
        /// The attribute and the explicit check both keep this from touching UI where no client is
        /// running.
        /// </summary>
        [ClientCallback]
        void DisplayBar(int experience)
        {
            if (!NetworkClient.active)
            {
                return;
            }

            // Unlike the hook, this initial fill is the raw total over the cap. For example, 300
            // over a cap of 600 gives half.
            float value = (float)experience / (float)currentLevelCap;
            value = Mathf.Clamp(value, 0f, 1f);

            //Sets the experience
            experienceBarImage.fillAmount = value;
        }

        #region Accessors

        public int GetCurrentExperience()
        {
            return currentExperience;
        }

        public int GetCurrentRank()
        {
            return currentRank;
        }

        public bool IsLoseOnDamage()
        {
            return loseOnDamage;
        }

        public int GetPointsRequiredForRank()
        {
            // The experience at which the current rank began, which is the previous rank's cap.
            return experienceChart.GetLevelCap(currentRank - 1);
        }
        #endregion
    }

    /// <summary>
    /// Reduces a player's speed multiplier for a time, then restores it in Update.
    /// </summary>
    public class PlayerFreezeHandler : MonoBehaviour
    {
        [SerializeField] private PlayerStats stats;

        private bool isFrozen;
        private float freezeTime;

        [SerializeField] private float frozenSpeedMultiplier = 0.1f; 
        [SerializeField] private float normalSpeedMultiplier = 1.0f; 

        /// <summary>
        /// A new call replaces the remaining time rather than adding to it.
        /// </summary>
        public void Freeze(float duration)
        {
            isFrozen = true;
            freezeTime = duration;
            stats.SetSpeedMultiplier(frozenSpeedMultiplier);
        }

        private void Update()
        {
            if (!isFrozen)
            {
                return;
            }

            // The countdown runs on frame time, so the slow lasts at least the duration and ends
            // on the first frame at or past zero.
            freezeTime -= Time.deltaTime;
            if (freezeTime <= 0)
            {
                isFrozen = false;
                stats.SetSpeedMultiplier(normalSpeedMultiplier);
            }
        }
    }
}
