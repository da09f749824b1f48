/*
 * Waits delay seconds after Start, then each frame moves the Image's color a
 * lerpSpeed-times-deltaTime fraction of the remaining gap toward targetColor.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UITools
{
    public class ColorLerp : MonoBehaviour
    {
        [SerializeField]
        private float delay;

        [SerializeField]
        private Color targetColor;

        [SerializeField]
        private float lerpSpeed;

        private Image image;

        IEnumerator Lerp()
        {
            yield return new WaitForSeconds(delay);

            // The step shrinks as the gap closes, so the approach is exponential and the loop
            // stops only once the two colors compare equal.
            while (image.color != targetColor)
            {
                image.color = Color.Lerp(image.color, targetColor, lerpSpeed * Time.deltaTime);
                yield return null;
            }
        }

        void Awake()
        {
            image = GetComponent<Image>();
        }

        void Start()
        {
            StartCoroutine(Lerp());
        }
    }
}
