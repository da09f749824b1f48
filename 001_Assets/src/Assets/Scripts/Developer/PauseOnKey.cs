/*
 * Pauses the editor with Debug.Break on the frame the configured key goes down.
 */
using UnityEngine;

namespace Assets.Scripts.Developer
{
    public class PauseOnKey : MonoBehaviour
    {
        [SerializeField] private KeyCode key;

        private void Update()
        {
            if (Input.GetKeyDown(key))
            {
                Debug.Break();
            }
        }
    }
}
