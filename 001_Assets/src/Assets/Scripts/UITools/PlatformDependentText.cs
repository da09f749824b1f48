/*
 * Picks a Text's string by platform in Awake, with each later match overriding the earlier one:
 * web first, then any mobile platform, then Android or iOS specifically.
 */
using UnityEngine;
using Assets.Scripts.Utilities;
using UnityEngine.UI;

namespace Assets.Scripts.UITools
{
    public class PlatformDependentText : MonoBehaviour
    {
        [SerializeField]
        private Text textComponent;

        [SerializeField]
        private string webText;

        [SerializeField]
        private string mobileText;

        [SerializeField]
        private string androidText;

        [SerializeField]
        private string iOSText;

        void Awake()
        {
            // webText is applied on WebGL even when empty. The other texts apply only when not
            // null or empty; otherwise the earlier or authored text stays. On Android with both
            // mobileText and androidText set, androidText wins.
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                textComponent.text = webText;
            }

            if (Application.isMobilePlatform && !mobileText.IsNullOrEmpty())
            {
                textComponent.text = mobileText;
            }

            if (Application.platform == RuntimePlatform.Android && !androidText.IsNullOrEmpty())
            {
                textComponent.text = androidText;
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer && !iOSText.IsNullOrEmpty())
            {
                textComponent.text = iOSText;
            }
        }
    }
}
