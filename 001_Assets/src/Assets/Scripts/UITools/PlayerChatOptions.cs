/*
 * A chat option that holds an index and text assigned by MobileChatTextUpdater. SendChatIndex
 * passes that index to the local player's PlayerChat.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Player.Control;

namespace Assets.Scripts.UITools
{
    public class PlayerChatOptions : MonoBehaviour
    {
        [SerializeField]
        private Text text;

        private int index;

        public void SendChatIndex()
        {
            // Requires GameManager.LocalPlayer to be set and to carry a PlayerChat.
            GameManager.LocalPlayer.GetComponent<PlayerChat>().SendMessage(index);
        }

        public void SetIndex(int newIndex)
        {
            index = newIndex;
        }

        public void SetText(string newText)
        {
            text.text = newText;
        }
    }
}
