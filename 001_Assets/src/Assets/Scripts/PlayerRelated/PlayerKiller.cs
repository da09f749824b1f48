/*
 * Shows a fading "you killed" banner on the killer's client. Start registers a client handler for
 * DeathMessageType; PlayerHealthManager.Die sends that message to the killer's connection with the
 * victim's name. HandleDeath fills in the text and restarts the animation, and Update drives the
 * canvas alpha from alphaCurve until the curve's last key time.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.UI;

namespace Assets.Scripts.PlayerRelated
{
    public class PlayerKiller : MonoBehaviour
    {
        /// <summary>
        /// The sender in PlayerHealthManager and the handler here share this message id, so it must
        /// not clash with other registered message ids.
        /// </summary>
        public const short DeathMessageType = 49;

        [SerializeField]
        private string killMessage = "You killed {victim}!";

        [Header("Display")]
        [SerializeField]
        private CanvasGroup group;

        [SerializeField]
        private Text display;

        [SerializeField]
        private AnimationCurve alphaCurve;

        private bool animating;
        private float animationTime;

        /// <summary>
        /// Time of the curve's last key, where the animation stops.
        /// </summary>
        private float endTime;

        private void Start()
        {
            // The handler is registered only while a client is active, so a server without a
            // client never shows the banner.
            if (NetworkClient.active) NetworkManager.singleton.client.RegisterHandler(DeathMessageType, HandleDeath);

            // Reading the last key requires alphaCurve to have at least one key.
            endTime = alphaCurve[alphaCurve.length - 1].time;
        }

        private void HandleDeath(NetworkMessage netMsg)
        {
            var victimName = netMsg.ReadMessage<StringMessage>().value;
            var message = killMessage.Replace("{victim}", victimName);
            display.text = message;
            // A second kill during the animation replaces the text and restarts the fade from time
            // zero.
            animationTime = 0f;
            animating = true;
        }

        private void Update()
        {
            if (!NetworkClient.active) return;
            if (!animating) return;
            group.alpha = alphaCurve.Evaluate(animationTime);
            animationTime += Time.deltaTime;
            if (animationTime >= endTime)
            {
                // Alpha is forced to zero at the end, whatever the curve's final value is.
                group.alpha = 0f;
                animating = false;
            }
        }
    }
}
