/*
 * Keeps one persistent popup for fatal connection messages, along with an optional link that the
 * popup's click handler opens.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Vallelio
{
    public class ConnectionStatus : MonoBehaviour
    {

        public static ConnectionStatus Instance;

        [SerializeField]
        private GameObject popup;

        [SerializeField]
        private Text display;

        private string url;

        private void Awake()
        {
            // A newly awoken instance destroys the previous instance's whole object and takes its
            // place, so the copy loaded last wins.
            if (Instance != null)
                Destroy(Instance.gameObject);

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        public void OnClick()
        {
            // An empty url, which is PopupFatal's default, makes a click do nothing.
            if (!string.IsNullOrEmpty(url))
                Application.OpenURL(url);
        }

        public void PopupFatal(string message, string url = "")
        {
            this.url = url;
            display.text = message;
            popup.SetActive(true);
        }

    }
}
