/*
 * Decides whether the tutorial replay button is shown, and starts a game in tutorial mode when it
 * is clicked. The button uses the "done-tutorial" preference, which is -1 when unset and 1 once
 * the tutorial has finished.
 */
using Assets.Scripts.UITools;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Tutorial
{
    public class TutorialButton : MonoBehaviour
    {
        [SerializeField] private Text text;
        [SerializeField] private GameplayPlayButton gameplayPlayButton;
        [SerializeField] private PlayButton playButton;
        [SerializeField] private Image buttonImage;
        [SerializeField] private Color disabledColor;

        private void Awake()
        {
            // On WebGL the tutorial always counts as done, so the button is always shown there.
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                PlayerPrefs.SetInt("done-tutorial", 1);
            }

            if (!PlayerPrefs.HasKey("done-tutorial"))
            {
                PlayerPrefs.SetInt("done-tutorial", -1);
            }

            // The parent is shown only for values above zero, so -1 or 0 hides the button until
            // the tutorial has been completed.
            transform.parent.gameObject.SetActive(PlayerPrefs.GetInt("done-tutorial") > 0);
        }

        public void Reset()
        {
            buttonImage.color = Color.white;
            text.color = Color.white;
        }

        public void DisabledColor()
        {
            buttonImage.color = disabledColor;
            text.color = disabledColor;
        }

        public void OnClick()
        {
            DisabledColor();
            // The "do-tutorial" flag is set before the play button is clicked, so whatever the
            // click starts can read it.
            PlayerPrefs.SetInt("do-tutorial", 1);
            // The gameplay play button is used when it is assigned, and the menu play button
            // otherwise.
            if (gameplayPlayButton != null)
            {
                gameplayPlayButton.OnClick();
            }
            else
            {
                playButton.OnClick();
            }
        }
    }
}
