/*
 * Wraps Unity Ads: Start initializes the service and builds the rewarded-ad options, and the Show
 * methods play an interstitial or rewarded video. When a rewarded video finishes, the callback
 * sets GiveReward and RewardPending and caches the current experience UUID in PlayerPrefs. Update
 * turns RewardPending into one onReward invocation in a later frame. GiveReward stays true until
 * RewardFalse is called.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using Assets.Scripts.Experience;
using UnityEngine.Events;

namespace Assets.Scripts.AdRelated
{
    public class AdManager : MonoBehaviour
    {
        private const string gameId = "YOUR_UNITY_ADS_GAME_ID";
        public static AdManager Instance;
        public bool GiveReward { get; private set; }
        public bool RewardPending { get; private set; }
        public UnityEvent onReward;
        ShowOptions options;
        public string uuidCacheKey = "uuid-cache";
        void Awake()
        {
            // Only the first AdManager to wake becomes Instance; any later one keeps running but
            // is not reachable through Instance.
            if (Instance == null)
            {
                Instance = this;
            }
        }

        void Start()
        {
            // initialize advertisment
            if (Advertisement.isSupported && !Advertisement.isInitialized)
            {
                Advertisement.Initialize(gameId, false);
            }

            // reward callback
            options = new ShowOptions { resultCallback = RewardAdCallback };
        }

        public void ShowIntersitialAd()
        {
            Advertisement.Show("video");
            UnityEngine.Analytics.Analytics.CustomEvent("watchedInterstitial", new Dictionary<string, object>());
        }

        public void RewardFalse()
        {
            GiveReward = false;
        }

        // show reward ad
        public void ShowRewardAd()
        {
            // options is built in Start, so before Start has run it is still null and no result
            // callback is attached.
            Advertisement.Show("rewardedVideo", options);
        }

        // callback for reward ad
        public void RewardAdCallback(ShowResult result)
        {
            Better.Log("Ad result: " + result);
            if (result == ShowResult.Finished)
            {
                GiveReward = true;
                RewardPending = true;
                // Copies the value stored under the experience database's UUID key into the
                // uuidCacheKey entry at the moment the reward is earned.
                PlayerPrefs.SetString(uuidCacheKey, PlayerPrefs.GetString(ExperienceDatabase.Instance.ExpUuidKey));
            }
        }

        public bool IsIncentivizedAdReady()
        {
            return Advertisement.IsReady("rewardedVideo");
        }

        void Update()
        {
            if (RewardPending)
            {
                // The flag is cleared before invoking, so each finished ad raises onReward once.
                RewardPending = false;
                onReward.Invoke();
            }
        }
    }
}
