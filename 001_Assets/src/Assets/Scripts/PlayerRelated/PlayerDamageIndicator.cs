/*
 * Flashes a full-screen red image on clients by driving its alpha along redFlashCurve. Awake
 * subscribes Reset to the health manager's OnDeath and OnDestroy removes it, so a flash running at
 * death is cut off and the image goes clear.
 */
using Assets.Scripts.SceneElements;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Assets.Scripts.PlayerRelated
{
    public class PlayerDamageIndicator : MonoBehaviour
    {
        [SerializeField]
        private SceneElementReference redFlashIndicator;
        [SerializeField]
        private AnimationCurve redFlashCurve;

        private Image redFlashImage;

        
        private void OnDestroy()
        {
            GetComponent<PlayerHealthManager>().OnDeath -= Reset;
        }
        private void Awake()
        {
            GetComponent<PlayerHealthManager>().OnDeath += Reset;

            if (NetworkClient.active)
                redFlashImage = SceneElements.SceneElements.Get(redFlashIndicator).GetComponent<Image>();
        }
        public void Flash()
        {
            StartCoroutine(FlashAnim());
        }
        System.Collections.IEnumerator FlashAnim()
        {
            float time = 0f;
            // The flash lasts until the curve's last key, so the curve needs at least one key.
            float endTime = redFlashCurve[redFlashCurve.length - 1].time;

            Color damageColour = redFlashImage.color;

            while (time < endTime)
            {
                float value = redFlashCurve.Evaluate(time);
                value = Mathf.Clamp(value, 0f, 1f);

                // The colour is read again each frame, so only alpha is written and changes others
                // make to the RGB are kept.
                damageColour = redFlashImage.color;
                damageColour.a = value;
                redFlashImage.color = damageColour;

                time += Time.deltaTime;
                yield return null;
            }

            Reset();
        }

        public void Reset()
        {
            if (redFlashImage != null)
            {
                // Stops any flash in progress before alpha is forced to zero; the flash calls
                // Reset itself as its last step.
                StopAllCoroutines();
                var newColor = redFlashImage.color;
                newColor.a = 0;
                redFlashImage.color = newColor;
            }
        }
    }
}
