/*
 * Gives read-only access to an emote's editor-assigned Text and Image so other code can fill them
 * in.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UITools
{
    internal class ChatEmote : MonoBehaviour
    {
        [SerializeField]
        private Text text;

        [SerializeField]
        private Image image;

        public Text Text { get { return text; } }
        public Image Image { get { return image; } }
    }
}
