/*
 * Links a name InputField to NameRememberer's static state. It restores the saved name and
 * restores focus if the previous NameRememberer ended focused. Pressing Return counts as clicking
 * the assigned button.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UITools
{
    [RequireComponent(typeof(InputField))]
    public class InputSubmitHandler : MonoBehaviour
    {
        [SerializeField]
        private Button button;

        InputField nameInput;

        public void UpdateName()
        {
            NameRememberer.savedName = nameInput.text;
            // NameRememberer.nameKey is filled in only by NameRememberer.Awake, so this key is
            // valid only after such a component has woken.
            PlayerPrefs.SetString(NameRememberer.nameKey, NameRememberer.savedName);
        }

        void Awake()
        {
            nameInput = GetComponent<InputField>();

            nameInput.onEndEdit.AddListener(submittedText =>
            {
                // onEndEdit also fires when focus is lost, so checking Return in this frame limits
                // the submit to the Enter key. The field is disabled right after submitting.
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    button.onClick.Invoke();
                    nameInput.enabled = false;
                }
            });

            if (NameRememberer.isFocused)
            {
                nameInput.Select();
                nameInput.ActivateInputField();
                StartCoroutine(MoveTextEnd());
            }

            // The name kept in the static field during this run takes priority over the one stored
            // in PlayerPrefs.
            if (!string.IsNullOrEmpty(NameRememberer.savedName))
            {
                nameInput.text = NameRememberer.savedName;
            }
            else if (PlayerPrefs.HasKey(NameRememberer.nameKey))
            {
                nameInput.text = PlayerPrefs.GetString(NameRememberer.nameKey);
            }
        }

        IEnumerator MoveTextEnd()
        {
            // The caret move is held back to the end of the frame, after the activation requested
            // in Awake.
            yield return new WaitForEndOfFrame();
            nameInput.MoveTextEnd(true);
        }
    }
}
