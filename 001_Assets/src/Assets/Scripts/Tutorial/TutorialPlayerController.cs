/*
 * Player-side part of the tutorial built on UNet. The server marks the player with SetTutorial and
 * uses the RPCs to drive the local player's client. Every RPC returns early except on the owning
 * client. Objects are passed as indices into the objectIndex array of the client's own
 * TutorialScript copy. At start, and again at the end of the tutorial, the leaderboard and crown
 * are hidden and then shown again.
 */
using System.Collections;
using Assets.Scripts.PlayerRelated.Compass;
using Assets.Scripts.PlayerRelated.Control;
using Assets.Scripts.SceneElements;
using Assets.Scripts.UITools;
using BetterUtil;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Assets.Scripts.Tutorial
{
    public class TutorialPlayerController : NetworkBehaviour
    {
        public bool TutorialStarted
        {
            get { return tutorialStarted; }
            set { tutorialStarted = value; }
        }

        /// <summary>
        /// As a SyncVar, a value set on the server reaches clients, so Start on the client can see
        /// whether this player was spawned into the tutorial.
        /// </summary>
        [SyncVar] private bool tutorialStarted;
        [SerializeField] private GameObject crown;
        [SerializeField] private CompasDisplay crownDisplay;
        [SerializeField] private float textFadeSpeed;
        [SerializeField] private SceneElementReference leaderboardElement;
        private PlayerInput input;
        private TutorialScript tutorial;
        private GameObject leaderboard;

        public void SetTutorial(TutorialScript script)
        {
            TutorialStarted = true;
            tutorial = script;
        }

        private void Start()
        {
            // Only a pure client's local player goes on. Other players' copies and a host stop
            // here, so leaderboard stays unset for them.
            if (!isLocalPlayer || NetworkServer.active)
            {
                return;
            }
            leaderboard = SceneElements.SceneElements.Get(leaderboardElement).gameObject;
            if (tutorialStarted)
            {
                ClientStartTutorial();
            }
        }

        private void ClientStartTutorial()
        {
            // The "done-tutorial" value is below 1 both when it is -1 and when it is missing,
            // which reads as 0. In both cases the first run is logged and reported to Analytics.
            if (PlayerPrefs.GetInt("done-tutorial") < 1)
            {
                Better.Log("STARTED TUTORIAL FIRST TIME");
                Analytics.CustomEvent("startedTutorial");
            }
            leaderboard.SetActive(false);
            crown.SetActive(false);
        }

        [ClientRpc]
        public void RpcEndTutorial()
        {
            if (!isLocalPlayer)
            {
                return;
            }
            if (PlayerPrefs.GetInt("done-tutorial") < 1)
            {
                Better.Log("FINISHED TUTORIAL FIRST TIME");
                Analytics.CustomEvent("finishedTutorial");
            }
            leaderboard.SetActive(true);
            crown.SetActive(true);
            // Stored after the check above, so only the first completion is reported.
            PlayerPrefs.SetInt("done-tutorial", 1);
            // Removes this client's tutorial copy. The server destroys its own copy in
            // TutorialScript.
            Destroy(tutorial.gameObject);
        }

        [ClientRpc]
        public void RpcBlackBars()
        {
            if (!isLocalPlayer)
            {
                return;
            }
            CameraBlackBars.Instance.BlackBars();
        }

        [ClientRpc]
        public void RpcUnBlackBars()
        {
            if (!isLocalPlayer)
            {
                return;
            }
            CameraBlackBars.Instance.UnBlackBars();
        }

        [ClientRpc]
        public void RpcFreeze()
        {
            if (!isLocalPlayer)
            {
                return;
            }
            input.SetFreeze(true);
        }

        [ClientRpc]
        public void RpcUnfreeze()
        {
            if (!isLocalPlayer)
            {
                return;
            }
            input.SetFreeze(false);
        }

        [ClientRpc]
        public void RpcShowText(int index)
        {
            if (!isLocalPlayer)
            {
                return;
            }
            var group = tutorial.GetObjectFromIndex(index).GetComponent<CanvasGroup>();
            // Fades the CanvasGroup in toward full opacity.
            StartCoroutine(StartFadeText(group, 1, textFadeSpeed));
        }

        [ClientRpc]
        public void RpcSetText(string message, int textObjectIndex)
        {
            if (!isLocalPlayer)
            {
                return;
            }
            var text = tutorial.GetObjectFromIndex(textObjectIndex).GetComponent<Text>();
            text.text = message;
        }

        [ClientRpc]
        public void RpcDestroyObject(int objectIndex)
        {
            if (!isLocalPlayer)
            {
                return;
            }
            Destroy(tutorial.GetObjectFromIndex(objectIndex));
        }

        [ClientRpc]
        public void RpcSetActive(int objectIndex, bool active)
        {
            if (!isLocalPlayer)
            {
                return;
            }
            tutorial.GetObjectFromIndex(objectIndex).SetActive(active);
        }

        private IEnumerator StartFadeText(CanvasGroup group, float target, float speed)
        {
            // Runs until alpha is within 0.001 of the target.
            while (Mathf.Max(group.alpha, target) - Mathf.Min(group.alpha, target) > .001f)
            {
                // Each frame closes a fixed share of the remaining gap. With a speed of 2 and a
                // 0.016 s frame, the share is 0.032, so alpha goes from 0 to 0.032 to about 0.063.
                // Lerp clamps the factor to 1, so a very large speed jumps straight to the target.
                group.alpha = Mathf.Lerp(group.alpha, target, speed * Time.deltaTime);
                yield return null;
            }
        }

        private void Awake()
        {
            input = GetComponent<PlayerInput>();
            // On a client this is the instance spawned by ClientTutorial, which must already exist
            // when the player awakes. On the server, SetTutorial replaces it.
            tutorial = ClientTutorial.Tutorial;
        }

        //Server side: the tutorial stops and goes with its player (and its cleanup list with it)
        private void OnDestroy()
        {
            if (NetworkServer.active && tutorial != null)
            {
                // Destroy only takes effect at the end of the frame, so the object is first
                // deactivated to stop its triggers and coroutines at once.
                tutorial.gameObject.SetActive(false);
                Destroy(tutorial.gameObject);
            }
        }
    }
}
