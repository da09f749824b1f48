/*
 * Animates a top and a bottom RectTransform bar toward one pair of vectors when opening and
 * another pair when closing. A coroutine calls UIUtil.RectLerp on both bars every frame. Awake
 * sets a static Instance so other code can call BlackBars or UnBlackBars. Each of those calls
 * stops whatever animation is running before it starts its own.
 */
using System.Collections;
using UnityEngine;
using Assets.Scripts.Utilities;

namespace Assets.Scripts.UITools
{
    public class CameraBlackBars : MonoBehaviour
    {
        public static CameraBlackBars Instance { get; private set; }

        [SerializeField]
        private float lerpSpeed;

        [SerializeField]
        private RectTransform topBlackBar;

        [SerializeField]
        private Vector2 topMinLerpOpen, topMaxLerpOpen;

        [SerializeField]
        private Vector2 topMinLerpClose, topMaxLerpClose;

        [SerializeField]
        private RectTransform bottomBlackBar;

        [SerializeField]
        private Vector2 bottomMinLerpOpen, bottomMaxLerpOpen;

        [SerializeField]
        private Vector2 bottomMinLerpClose, bottomMaxLerpClose;

        public void BlackBars()
        {
            // Stopping every coroutine first keeps an opening and a closing animation from driving
            // the same bars in the same frame.
            StopAllCoroutines();
            StartCoroutine(StartBlackBars());
        }

        IEnumerator StartBlackBars()
        {
            // The non-short-circuit | evaluates both RectLerp calls each frame, so both bars
            // advance together, and the loop ends only in a frame where both return true.
            while (!UIUtil.RectLerp(topBlackBar, topMinLerpOpen, topMaxLerpOpen, lerpSpeed) | !UIUtil.RectLerp(bottomBlackBar, bottomMinLerpOpen, bottomMaxLerpOpen, lerpSpeed))
                yield return null;
        }

        public void UnBlackBars()
        {
            StopAllCoroutines();
            StartCoroutine(StartUnBlackBars());
        }

        IEnumerator StartUnBlackBars()
        {
            // Same pattern as opening, using the close vectors, so both bars keep moving until
            // both calls report true.
            while (!UIUtil.RectLerp(topBlackBar, topMinLerpClose, topMaxLerpClose, lerpSpeed) | !UIUtil.RectLerp(bottomBlackBar, bottomMinLerpClose, bottomMaxLerpClose, lerpSpeed))
                yield return null;
        }

        void Awake()
        {
            Instance = this;
        }
    }
}
