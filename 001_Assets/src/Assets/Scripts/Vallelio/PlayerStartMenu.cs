/*
 * Drives the start menu. Spawn marks the player spawned, fires onSpawn and activates the menu
 * objects, then a coroutine waits until the client scene is ready before sending a
 * PlayerJoinMessage built from the name field and stored preferences. ShowDeath clears the spawned
 * flag so another Spawn can go through. Fade animates the canvas group's alpha along a curve and
 * then hides the whole root. Start seeds the preference keys that the join message reads.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.AdRelated;
using Assets.Scripts.Experience;
using Assets.Scripts.SessionPoints;
using Assets.Scripts.Tutorial;
using Assets.Scripts.UITools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Assets.Scripts.Vallelio
{
    public class PlayerStartMenu : MonoBehaviour
    {

        [SerializeField]
        private GameObject menu;

        [SerializeField]
        private CanvasGroup group;

        [SerializeField]
        private AnimationCurve fadeCurve;

        [SerializeField]
        private float fadeSpeed;

        [SerializeField]
        private InputField nameInput;

        [SerializeField]
        private UnityEvent onSpawn;

        [SerializeField]
        private UnityEvent onDeath;

        [SerializeField]
        private PlayButton playButton;

        [SerializeField]
        private TutorialButton tutorialButton;

        [SerializeField]
        private string doneTutorialKey = "done-tutorial";

        private bool spawned;

        public void ShowDeath()
        {
            // Unity's overloaded equality makes this == null true for a destroyed component, so
            // the method returns early instead of touching destroyed objects.
            if (this == null || gameObject == null || menu == null)
                return;

            spawned = false;
            onDeath.Invoke();
        }

        public string GetReward()
        {
            // Returns the string cached under AdManager's key; Start makes sure the key exists,
            // empty by default.
            return PlayerPrefs.GetString(AdManager.Instance.uuidCacheKey);
        }

        public void UnsetReward()
        {
            AdManager.Instance.RewardFalse();
        }

        private IEnumerator FadeMenu()
        {
            // step rises from 0 toward 1 at fadeSpeed per second, so a fadeSpeed of 2 gives a fade
            // of about half a second.
            float step = 0f;
            while (step < 1f)
            {
                group.alpha = fadeCurve.Evaluate(step);
                step += Time.deltaTime * fadeSpeed;
                yield return null;
            }
            // tutorialButton is reset only inside this check, so it must be assigned whenever
            // playButton is.
            if (playButton != null)
            {
                playButton.ResetPlayButton();
                tutorialButton.Reset();
            }
            // Deactivates the topmost root of the group's hierarchy, not only the group itself.
            group.transform.root.gameObject.SetActive(false);
        }

        public void Fade()
        {
            StartCoroutine(FadeMenu());
        }

        public void Spawn()
        {
            // The guard stops a second add-player request until ShowDeath clears the flag.
            if (spawned)
                return;

            spawned = true;

            onSpawn.Invoke();

            gameObject.SetActive(true);
            transform.parent.gameObject.SetActive(true);

            // The name is captured now, so edits to the field after this point do not change this
            // join.
            var playerName = nameInput.text;

            StartCoroutine(SpawnWaiter(playerName));
        }

        private IEnumerator SpawnWaiter(string playerName)
        {
            while (!ClientScene.ready)
                yield return null;
            var uuid = PlayerPrefs.GetString(ExperienceDatabase.Instance.ExpUuidKey);
            // An empty uuid preference becomes Guid.Empty; any other value must be valid Guid
            // text, or new Guid throws. DoneTutorial is true only when done-tutorial is above 0
            // and do-tutorial is below 0; with Start's defaults of -1 for both, it is false until
            // done-tutorial gets a positive value.
            var msg = new PlayerJoinMessage(playerName, uuid == string.Empty ? System.Guid.Empty : new System.Guid(uuid),
                AdManager.Instance.GiveReward, ClientSessionPointsManager.Instance.SessionId, 
                string.Empty, PlayerPrefs.GetInt(doneTutorialKey) > 0 && PlayerPrefs.GetInt("do-tutorial") < 0);
            // Sends the join message with controller id 0 on the ready connection; the server
            // receives it in OnServerAddPlayer.
            ClientScene.AddPlayer(ClientScene.readyConnection, 0, msg);
            UnsetReward();
            // Resetting do-tutorial after each join means a tutorial request applies to one join
            // only.
            PlayerPrefs.SetInt("do-tutorial", -1);
        }

        private void Start()
        {
            if (!PlayerPrefs.HasKey(AdManager.Instance.uuidCacheKey))
                PlayerPrefs.SetString(AdManager.Instance.uuidCacheKey, string.Empty);

            if (!PlayerPrefs.HasKey(doneTutorialKey))
                PlayerPrefs.SetInt(doneTutorialKey, -1);

            if (!PlayerPrefs.HasKey("do-tutorial"))
                PlayerPrefs.SetInt("do-tutorial", -1);
        }

    }
}
