/*
 * Runs the client's death screen and respawn menu. Start registers HandleDeath for
 * PlayerDieMessageId on clients. HandleDeath reads the death message, turns the player's XP and
 * GameManager's respawn and reward XP into ranks, decides whether the reward option shows, fills
 * in the weapon and killer text, then fades in the death message and opens the menu. Opening
 * waits, scales the HUD up, darkens the background and slides the panels in one after another.
 * CloseRespawnMenu stops every coroutine on this component and animates them back out, and
 * OnBackButton also sends PlayerRespawnMessageId to the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AdRelated;
using Assets.Scripts.Experience;
using Assets.Scripts.Vallelio;
using Assets.Scripts.Purchasing;
using Assets.Scripts.SessionPoints;
using Assets.Scripts.Stats.Data;
using Assets.Scripts.Weapons;
using BetterUtil;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.UI;

namespace Assets.Scripts.PlayerRelated
{
    public class PlayerDeath : MonoBehaviour
    {
        /// <summary>
        /// The client handles PlayerDieMessageId and sends PlayerRespawnMessageId, so the server
        /// must use these same values.
        /// </summary>
        public const short PlayerDieMessageId = 48;
        public const short PlayerRespawnMessageId = 67;

        [SerializeField]
        private ExperienceChart chart;

        [SerializeField] private RectTransform oldRespawn;
        [SerializeField] private Text oldRespawnText;
        [SerializeField] private RectTransform oldReward;
        [SerializeField] private Text oldRewardText;
        [SerializeField] private RectTransform oldMenuButton;

        [SerializeField] private GunManager gunManager;

        [SerializeField] private RectTransform statsSection;
        [SerializeField] private RectTransform purchaseSection;

        [SerializeField] private RespawnPurchaseButton purchaseButton;
        [SerializeField] private RespawnPurchaseButton respawnButton;
        [SerializeField] private RespawnPurchaseButton adButton;
        [SerializeField] private float minPurchaseCost;
        [SerializeField] private float maxPurchaseCost;
        [SerializeField] private float minAdCost;
        [SerializeField] private float maxAdCost;

        [SerializeField] private PlayerStartMenu startMenu;
        [SerializeField] private Text deathMessageField;
        [SerializeField] private Text notificationField;
        [SerializeField] private CanvasGroup menuGroup;
        [SerializeField] private string deathMessage = "You were killed by {killer}!";
        [SerializeField] private float hudLerpSpeed;
        [SerializeField] private float hudLerpAwaySpeed;
        [SerializeField] private float slideTime;
        [SerializeField] private float fadeTime;
        [SerializeField] private GameObject hud;
        [SerializeField] private GameObject subMenu;
        [SerializeField] private GameObject background;
        [SerializeField] private GameObject backButton;

        [SerializeField] private AnimationCurve menuFadeInCurve;
        [SerializeField] private AnimationCurve notificationTextFadeInCurve;
        [SerializeField] private AnimationCurve notificationTextFadeOutCurve;
        /// <summary>
        /// Rank thresholds: above alwaysShowRewardButton the reward option always shows; above
        /// sometimesShowRewardButton it shows with probability rewardButtonChance.
        /// </summary>
        [SerializeField] private int alwaysShowRewardButton;
        [SerializeField] private int sometimesShowRewardButton;
        [SerializeField] private float rewardButtonChance;
        [SerializeField] private GameObject rewardButton;


        private CanvasGroup deathMessageGroup;
        private CanvasGroup notificationTextGroup;
        /// <summary>
        /// Kept from the last death so that OpenRespawnMenuCoroutine can read its ShowAd flag.
        /// </summary>
        private PlayerDeathMessage msg;
        private bool showRewardButton;
        [SerializeField] private float showDelay;

        private AdManager adManager;
        /// <summary>
        /// Set in Awake, so the last instance to wake is the one returned.
        /// </summary>
        public static PlayerDeath Instance { get; private set; }
        private void HandleDeath(NetworkMessage netMsg)
        {
            msg = netMsg.ReadMessage<PlayerDeathMessage>();
            var playerXp = msg.PlayerXp;
            var weaponRespawnXp = GameManager.Instance.GetRespawnXp(msg.PlayerXp);
            var weaponRewardXp = GameManager.Instance.GetRewardXp(msg.PlayerXp);

            var playerRank = chart.GetRank(playerXp);
            var weaponRespawnRank = chart.GetRank(weaponRespawnXp);
            var weaponRewardRank = chart.GetRank(weaponRewardXp);

            var showReward = false;

            // Example: thresholds 10 and 5 with chance 0.3. Rank 12 always shows it, rank 7 shows
            // it about 30% of the time, and rank 5 never does, since both tests are strictly
            // greater.
            if (playerRank > alwaysShowRewardButton)
            {
                showReward = true;
            }
            else if (playerRank > sometimesShowRewardButton)
            {
                if (UnityEngine.Random.Range(0f, 1f) < rewardButtonChance)
                    showReward = true;
            }
            oldReward.gameObject.SetActive(showReward);
            showRewardButton = showReward;

            // Ranks count from 1 and the list from 0, so rank 1 names the first weapon; ranks must
            // lie between 1 and the list's count.
            var respawnWeapon = gunManager.Weapons.List[weaponRespawnRank - 1].GetComponent<Weapon>().WeaponName;
            var rewardWeapon = gunManager.Weapons.List[weaponRewardRank - 1].GetComponent<Weapon>().WeaponName;

            this.oldRespawnText.text = "Respawn with " + respawnWeapon;
            this.oldRewardText.text = "Respawn with " + rewardWeapon;

            // The killer name is wrapped in a rich-text colour tag, which shows as colour only if
            // the Text renders rich text.
            var killerName = "<color=#FF0096>" + msg.Killer + "</color>";

            deathMessageField.text = deathMessage.Replace("{killer}", killerName);

            Better.Log("I had % points!", msg.Points);

            startMenu.ShowDeath();

            StartCoroutine(AnimateGroupAlpha(notificationTextFadeInCurve, deathMessageGroup));

            // The message fade and the menu opening run at the same time.
            StartCoroutine(OpenRespawnMenuCoroutine());
        }

        /// <summary>
        /// Buckets each stat's tiers by PointCost against credits*min and credits*max and returns
        /// one formatted line per stat for the costliest tier in range. Example: credits 100, min
        /// 0.2, max 0.5 give a range of 20 to 50; tiers costing 10, 30, 45 and 80 split into too
        /// low, in range, in range and too high, and 45 is chosen.
        /// </summary>
        private List<string> GetStatsInRange(int credits, float min, float max)
        {
            var minCost = credits * min;
            var maxCost = credits * max;

            var statUpgrades = new Dictionary<Stat, StatTier>();

            var inRange = new Dictionary<Stat, List<StatTier>>();
            var tooHigh = new Dictionary<Stat, List<StatTier>>();
            var tooLow = new Dictionary<Stat, List<StatTier>>();
            foreach (var stat in GameManager.Instance.StatList.List)
            {
                if (stat.NeverModified)
                    continue;

                // Index 0 is skipped; only tiers from 1 up are considered.
                for (var i = 1; i < stat.Tiers.Count; i++)
                {
                    var tier = stat.Tiers[i];
                    if (tier.PointCost < minCost)
                    {
                        if (!tooLow.ContainsKey(stat))
                        {
                            tooLow.Add(stat, new List<StatTier>());
                        }

                        tooLow[stat].Add(tier);
                    }
                    else if (tier.PointCost > maxCost)
                    {
                        if (!tooHigh.ContainsKey(stat))
                        {
                            tooHigh.Add(stat, new List<StatTier>());
                        }

                        tooHigh[stat].Add(tier);
                    }
                    else
                    {
                        if (!inRange.ContainsKey(stat))
                        {
                            inRange.Add(stat, new List<StatTier>());
                        }

                        inRange[stat].Add(tier);
                    }
                }
            }

            // With nothing in range, the result is null if nothing is too cheap either. If every
            // tier is too cheap, those tiers are used instead; otherwise inRange stays empty and
            // an empty list comes back.
            if (inRange.Count == 0)
            {
                if (tooLow.Count == 0)
                    return null;

                if (tooHigh.Count == 0)
                    inRange = tooLow;
            }

            foreach (var pair in inRange)
            {
                // Each list has at least one tier, since lists are only created when a tier is
                // added.
                var maxInList = pair.Value[0];

                foreach (var tier in pair.Value)
                {
                    if (tier.PointCost > maxInList.PointCost)
                        maxInList = tier;
                }

                statUpgrades.Add(pair.Key, maxInList);
            }

            return statUpgrades.Select(kvp => kvp.Key.ToString(kvp.Value)).ToList();
        }

        private void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            if (NetworkClient.active)
                NetworkManager.singleton.client.RegisterHandler(PlayerDieMessageId, HandleDeath);

            notificationTextGroup = notificationField.GetComponentInParent<CanvasGroup>();
            deathMessageGroup = deathMessageField.GetComponentInParent<CanvasGroup>();
            adManager = AdManager.Instance;
            // Starting with a close puts the menu, panels and background into their hidden state.
            CloseRespawnMenu();
        }

        public void OpenRespawnMenu()
        {
            StartCoroutine(OpenRespawnMenuCoroutine());
        }

        public void CloseRespawnMenu()
        {
            var group = subMenu.GetComponent<CanvasGroup>();
            // The hidden submenu stops taking clicks at once, before any animation.
            group.blocksRaycasts = false;


            // Halts an opening that is still running, along with HUD scaling and alpha fades, so
            // the close animations do not fight them.
            StopAllCoroutines();

            StartCoroutine(AnimateGroupAlpha(notificationTextFadeOutCurve, deathMessageGroup));
            // Panels go back off screen: the respawn panel to x anchors -1..0 on the left, the
            // reward panel to 1..2 on the right, and the menu button to y -1..0 below.
            StartCoroutine(AnimateSlide(oldRespawn, -1, 0f, Axes.X));
            StartCoroutine(AnimateSlide(oldReward, 1, 2f, Axes.X));
            StartCoroutine(AnimateSlide(oldMenuButton, -1f, 0f, Axes.Y));
            StartCoroutine(ScreenFade(0f));
        }

        System.Collections.IEnumerator OpenRespawnMenuCoroutine()
        {
            #region Mobile Specific (Ad)

            if (Application.isMobilePlatform)
            {
                // msg is null when the menu opens before any death message has arrived, so the
                // null check is needed.
                if (msg != null && msg.ShowAd)
                {
                    adManager.ShowIntersitialAd();
                }
            }
            #endregion

            yield return new WaitForSeconds(showDelay);
            HideGameHud();
            // The steps run one after another: the background fades to half alpha, then the
            // respawn panel, the reward panel and the menu button slide in.
            yield return ScreenFade(0.5f);
            yield return StartCoroutine(AnimateSlide(oldRespawn, 0, 1f, Axes.X));
            yield return StartCoroutine(AnimateSlide(oldReward, 0, 1f, Axes.X));
            yield return StartCoroutine(AnimateSlide(oldMenuButton, 0f, 1f, Axes.Y));
        }

        public void ShowGameHud()
        {
            // Scale 1 is the HUD's normal size; HideGameHud grows it to 2.
            StartCoroutine(AnimateRectScale(hud, new Vector2(1f, 1f), hudLerpSpeed));
        }

        public void HideGameHud()
        {
            StartCoroutine(AnimateRectScale(hud, new Vector2(2f, 2f), hudLerpAwaySpeed));
        }

        public void OnBackButton()
        {
            CloseRespawnMenu();

            // menuGroup is made fully transparent first so the fade-in curve starts from nothing.
            menuGroup.alpha = 0f;

            HotNetworkManager.Instance.client.Send(PlayerRespawnMessageId, new EmptyMessage());

            StartCoroutine(AnimateGroupAlpha(menuFadeInCurve, menuGroup));
        }

        private System.Collections.IEnumerator ScreenFade(float target)
        {
            var bg = background.GetComponent<Image>();
            var newColor = bg.color;

            // Each frame moves a fraction fadeTime*deltaTime of the remaining gap, and the loop
            // snaps to target once within 0.05. Example: fadeTime 5 at 0.02 s per frame gives 0.1,
            // so from 0 toward 0.5 alpha goes 0.05, then 0.095, and so on.
            while (Mathf.Max(newColor.a, target) - Mathf.Min(newColor.a, target) > 0.05f)
            {
                newColor.a = Mathf.Lerp(newColor.a, target, fadeTime * Time.deltaTime);
                bg.color = newColor;

                yield return null;
            }

            newColor.a = target;
            bg.color = newColor;
        }

        private System.Collections.IEnumerator AnimateGroupAlpha(AnimationCurve curve, CanvasGroup group)
        {
            float time = 0f;
            float endTime = curve[curve.length - 1].time;

            while (time < endTime)
            {
                float value = curve.Evaluate(time);
                value = Mathf.Clamp(value, 0f, 1f);
                time += Time.deltaTime;

                group.alpha = value;
                yield return null;
            }

            // The last frame can step past endTime, so the curve's final value is set explicitly.
            var endingValue = curve.Evaluate(endTime);
            endingValue = Mathf.Clamp(endingValue, 0f, 1f);

            group.alpha = endingValue;
        }

        private System.Collections.IEnumerator AnimateRectScale(GameObject go, Vector2 targetScale, float lerpSpeed)
        {
            var rect = go.GetComponent<RectTransform>();

            // Eases by lerpSpeed*deltaTime of the remaining distance each frame until within
            // 0.001, then snaps to the target.
            while (Vector3.Distance(rect.localScale, targetScale) > 0.001f)
            {
                rect.localScale = Vector3.Lerp(rect.localScale, targetScale, lerpSpeed * Time.deltaTime);
                yield return null;
            }

            rect.localScale = targetScale;
        }

        private System.Collections.IEnumerator AnimateSlide(RectTransform rect, float lerpToMin, float lerpToMax, Axes axis)
        {
            Vector2 targetMin, targetMax;
            // Only the chosen axis's anchors move; the other axis keeps its current anchors.
            if (axis == Axes.Y)
            {
                targetMin = new Vector2(rect.anchorMin.x, lerpToMin);
                targetMax = new Vector2(rect.anchorMax.x, lerpToMax);
            }
            else
            {
                targetMin = new Vector2(lerpToMin, rect.anchorMin.y);
                targetMax = new Vector2(lerpToMax, rect.anchorMax.y);
            }

            while (Vector3.Distance(rect.anchorMin, targetMin) > 0.001f ||
                   Vector3.Distance(rect.anchorMax, targetMax) > 0.001f)
            {
                rect.anchorMin = Vector3.Lerp(rect.anchorMin, targetMin, slideTime * Time.deltaTime);
                rect.anchorMax = Vector3.Lerp(rect.anchorMax, targetMax, slideTime * Time.deltaTime);

                // Zeroing the offsets each frame keeps the rect exactly filling its moving anchor
                // box.
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;
                yield return null;
            }

            rect.anchorMin = targetMin;
            rect.anchorMax = targetMax;

            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            
        }

        private void ResetSubMenuValues()
        {
            statsSection.anchorMin = new Vector2(-1f, statsSection.anchorMin.y);
            statsSection.anchorMax = new Vector2(0f, statsSection.anchorMax.y);

            statsSection.offsetMin = Vector2.zero;
            statsSection.offsetMax = Vector2.zero;

            // purchaseSection is replaced by the ad button's rect, so the inspector-assigned
            // section is no longer what this field points to.
            purchaseSection = adButton.GetComponent<RectTransform>();
            purchaseSection.anchorMin = new Vector2(1f, purchaseSection.anchorMin.y);
            purchaseSection.anchorMax = new Vector2(2f, purchaseSection.anchorMax.y);

            purchaseSection.offsetMin = Vector2.zero;
            purchaseSection.offsetMax = Vector2.zero;

            oldRespawn.anchorMin = new Vector2(-1f, oldRespawn.anchorMin.y);
            oldRespawn.anchorMax = new Vector2(0f, oldRespawn.anchorMax.y);

            oldRespawn.offsetMin = Vector2.zero;
            oldRespawn.offsetMax = Vector2.zero;

            oldReward.anchorMin = new Vector2(-1f, oldReward.anchorMin.y);
            oldReward.anchorMax = new Vector2(0f, oldReward.anchorMax.y);

            oldReward.offsetMin = Vector2.zero;
            oldReward.offsetMax = Vector2.zero;

            oldMenuButton.anchorMin = new Vector2(-1f, oldMenuButton.anchorMin.y);
            oldMenuButton.anchorMax = new Vector2(0f, oldMenuButton.anchorMax.y);

            oldMenuButton.offsetMin = Vector2.zero;
            oldMenuButton.offsetMax = Vector2.zero;

            // The background returns to fully transparent black.
            background.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
        }

        public void NormalRespawn()
        {
            

            if (NetworkClient.active)
            {
                // Analytics are only recorded when the reward option was offered; this method
                // sends no respawn request itself.
                if (showRewardButton)
                {
                    UnityEngine.Analytics.Analytics.CustomEvent("offeredRewardAd", new Dictionary<string, object>
                    {
                        { "playerDecision", "didntWatchAd" }
                    });
                }
            }
        }

        public void RewardRespawn()
        {
            if (NetworkClient.active)
            {
                UnityEngine.Analytics.Analytics.CustomEvent("offeredRewardAd", new Dictionary<string, object>
                {
                    { "playerDecision", "watchedAd" }
                });
            }
            // The rewarded ad is shown whether or not a client is active; only the analytics event
            // depends on it.
            adManager.ShowRewardAd();
        }
    }
}
