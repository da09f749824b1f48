/*
 * Shows a loading state on click and asks the ServerJoiner to connect. The click is remembered in
 * a static flag that outlives this object, so a later instance replays it in Start.
 * ResetPlayButton restores the play text and white colors and clears the flag.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Vallelio;

namespace Assets.Scripts.UITools
{
    public class PlayButton : MonoBehaviour
    {
        [SerializeField]
        private string playText;

        [SerializeField]
        private string loadingText;

        [SerializeField]
        private Color disabledColor;

        [SerializeField]
        private Text text;

        [SerializeField]
        private Image buttonImage;

        [SerializeField]
        private Button button;

        [SerializeField]
        private ServerJoiner joiner;

        private static bool playOnLoad;

        public void OnClick()
        {
            text.text = loadingText;

            text.color = disabledColor;
            buttonImage.color = disabledColor;

            playOnLoad = true;

            if (joiner != null)
                joiner.ConnectAuto();
        }

        void Start()
        {
            if (playOnLoad && text != null)
            {
                // Invoking onClick runs the button's listeners as if it were clicked, so a pending
                // play carries over to this instance.
                button.onClick.Invoke();
            }
        }

        public void ResetPlayButton()
        {
            // Does nothing unless a play is pending, so repeated resets have no effect.
            if (playOnLoad && text != null)
            {
                text.text = playText;

                text.color = Color.white;
                buttonImage.color = Color.white;
                playOnLoad = false;
            }
        }
    }
}
