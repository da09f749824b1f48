/*
 * Slides the store sidebar and item container between open and closed anchor layouts. Each Vector4
 * packs anchorMin in x and y and anchorMax in z and w. Each transform gets its own coroutine,
 * which eases the anchors and snaps them exactly once they are close.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Store
{
    public class StoreAnimation : MonoBehaviour
    {
        public void OpenShop()
        {
            // Stopping running coroutines first keeps a half-finished close from fighting the new
            // open.
            StopAllCoroutines();
            StartCoroutine(ShopAnimation(sidebarTransform, sidebarEnabled));
            StartCoroutine(ShopAnimation(containerTransform, containerEnabled));
        }

        private IEnumerator ShopAnimation(RectTransform tf, Vector4 lerpTo)
        {
            Vector2 anchorMin = new Vector2(lerpTo.x, lerpTo.y);
            Vector2 anchorMax = new Vector2(lerpTo.z, lerpTo.w);

            Vector2 distance = tf.anchorMin - anchorMin;
            float sqMagnitude = distance.sqrMagnitude;

            // Only the distance of anchorMin ends the loop; anchorMax moves by the same factor and
            // is snapped afterwards. Comparing squared lengths avoids a square root.
            while (sqMagnitude > bufferSq)
            {
                tf.anchorMin = Vector2.Lerp(tf.anchorMin, anchorMin, lerpSpeed * Time.deltaTime);
                tf.anchorMax = Vector2.Lerp(tf.anchorMax, anchorMax, lerpSpeed * Time.deltaTime);

                distance = tf.anchorMin - anchorMin;
                sqMagnitude = distance.sqrMagnitude;
                yield return null;
            }

            tf.anchorMin = anchorMin;
            tf.anchorMax = anchorMax;
        }

        public void CloseShop()
        {
            StopAllCoroutines();

            foreach (var container in StoreManager.Instance.StoreContainers)
            {
                // A normalized vertical position of 1 puts each list back at its top for the next
                // opening.
                container.ScrollRect.verticalNormalizedPosition = 1;
            }

            StartCoroutine(ShopAnimation(sidebarTransform, sidebarDisabled));
            StartCoroutine(ShopAnimation(containerTransform, containerDisabled));
        }

        [SerializeField]
        private RectTransform sidebarTransform;

        [SerializeField]
        private Vector4 sidebarDisabled;

        [SerializeField]
        private Vector4 sidebarEnabled;

        [SerializeField]
        private RectTransform containerTransform;

        [SerializeField]
        private Vector4 containerDisabled;

        [SerializeField]
        private Vector4 containerEnabled;

        [SerializeField]
        private float lerpSpeed;

        [SerializeField]
        private float buffer = 0.001f;
        private float bufferSq;

        private void Awake()
        {
            // With the default buffer of 0.001 this gives 0.000001, which matches the squared
            // distances tested in the loop.
            bufferSq = Mathf.Pow(buffer, 2);
        }
    }
}
