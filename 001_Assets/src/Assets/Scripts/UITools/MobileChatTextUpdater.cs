/*
 * Writes each string into the button at the same position and gives that button its position as
 * its index. Strings beyond the last button are dropped, and unused buttons keep their old text.
 */
using UnityEngine;

namespace Assets.Scripts.UITools
{
    public class MobileChatTextUpdater : MonoBehaviour
    {
        [SerializeField]
        private PlayerChatOptions[] buttons;

        public void UpdateMobileText(string[] desiredText)
        {
            int index = 0;
            foreach (string text in desiredText)
            {
                if (index >= buttons.Length)
                    break;

                buttons[index].SetIndex(index);
                buttons[index++].SetText(text);
            }
        }
    }
}
