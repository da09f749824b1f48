using UnityEngine;

namespace Assets.Scripts.UITools
{
    public class MobileChatTextUpdater : MonoBehaviour
    {
        [SerializeField]
        private PlayerChatOptions[] buttons;

        public void UpdateMobileText(string[] desiredText)
        {
            int a = 0;
            foreach (string text in desiredText)
            {
                if (a >= buttons.Length)
                    break;

                buttons[a].SetIndex(a);
                buttons[a++].SetText(text);
            }
        }
    }
}
