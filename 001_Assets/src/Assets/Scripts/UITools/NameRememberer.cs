/*
 * Keeps the player's name and input focus across instances through static fields. Awake publishes
 * the PlayerPrefs key and restores the name, preferring the static copy. Start focuses the field,
 * and OnDestroy records whether it was focused.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UITools
{
    public class NameRememberer : MonoBehaviour
    {
        public static bool isFocused;
        public static string savedName;
        public static string nameKey;

        [SerializeField]
        private InputField nameInput;

        [SerializeField]
        private string savedNameKey = "previous-player-name";

        public void UpdateName()
        {
            savedName = nameInput.text;
            PlayerPrefs.SetString(savedNameKey, savedName);
        }

        void Awake()
        {
            nameKey = savedNameKey;

            if (!string.IsNullOrEmpty(savedName))
            {
                nameInput.text = savedName;
            }
            else if (PlayerPrefs.HasKey(savedNameKey))
            {
                nameInput.text = PlayerPrefs.GetString(savedNameKey);
            }
        }

        void Start()
        {
            // Off mobile the field is always focused; on mobile it is focused only when the
            // previous instance ended focused.
            if (!Application.isMobilePlatform || isFocused)
            {
                nameInput.Select();
                nameInput.ActivateInputField();
            }
        }

        void OnDestroy()
        {
            // Static state outlives this object, so the next NameRememberer or InputSubmitHandler
            // to wake reads this flag.
            isFocused = nameInput.isFocused;
        }
    }
}
