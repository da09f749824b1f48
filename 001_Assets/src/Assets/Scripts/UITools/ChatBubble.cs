/*
 * Exposes three editor-assigned RectTransforms of a chat bubble (its own rect, the emote container
 * and the border) through read-only properties.
 */
using UnityEngine;

namespace Assets.Scripts.UITools
{
    public class ChatBubble : MonoBehaviour
    {
        [SerializeField]
        private RectTransform rect;

        [SerializeField]
        private RectTransform emoteContainer;

        [SerializeField]
        private RectTransform borderRect;

        public RectTransform Rect { get { return rect; } }
        public RectTransform EmoteContainer { get { return emoteContainer; } }

        public RectTransform BorderRect { get { return borderRect; } }
    }
}
