/*
 * A button component that only replaces the text of its assigned description label when SetText is
 * called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.SessionPoints
{
    public class RespawnPurchaseButton : MonoBehaviour
    {
        [SerializeField]
        private Text description;

        public void SetText(string descriptionText)
        {
            description.text = descriptionText;
        }
    }
}
