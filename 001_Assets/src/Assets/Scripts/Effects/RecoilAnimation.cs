using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Effects
{
    /// <summary>
    /// Controls recoil animation
    /// </summary>
    public class RecoilAnimation : MonoBehaviour
    {
        /// <summary>
        /// The curve of the recoil. Goes from 0 to 1
        /// </summary>
        [SerializeField]
        private AnimationCurve recoilCurve;

        /// <summary>
        /// How fast the curve goes
        /// </summary>
        [SerializeField]
        private float speed = 2.5f;

        /// <summary>
        /// The y-position at rest
        /// </summary>
        [SerializeField]
        private float yRest = 0.097f;

        /// <summary>
        /// The y-position when recoiling
        /// </summary>
        [SerializeField]
        private float yRecoil = -0.29f;

        /// <summary>
        /// Animate recoil
        /// </summary>
        public void AnimateRecoil()
        {
            // A new shot restarts from rest instead of two coroutines fighting over the position.
            StopAllCoroutines();
            StartCoroutine(Recoil());
        }

        private IEnumerator Recoil()
        {
            float step = 0;

            while (step <= 1)
            {
                // A curve value of 0 is rest and 1 is full recoil. Lerp clamps values outside 0 to
                // 1. At speed 2.5, one recoil lasts about 0.4 seconds.
                var yPos = Mathf.Lerp(yRest, yRecoil, recoilCurve.Evaluate(step));
                var position = transform.localPosition;
                position.y = yPos;
                transform.localPosition = position;
                step += Time.deltaTime * speed;

                yield return null;
            }
        }
    }
}
