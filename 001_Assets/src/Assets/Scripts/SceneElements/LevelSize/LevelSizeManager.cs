/*
 * Scales a walls object toward a networked target size, easing it there each frame. The server
 * starts the target at 1.5, and clients take the synced value. The hook method, also reached
 * through SetTargetMultiplier, stores the value and rebuilds targetVector. Update then closes part
 * of the remaining gap every frame and snaps to the exact value once within 0.001.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.SceneElements.LevelSize
{
    public class LevelSizeManager : NetworkBehaviour
    {
        [Serializable]
        public class SizePartition
        {
            public float capacityPercentageForPartition;
            public float capacityPercentageBeforeShrinking;
            public float partitionSizeMultiplier;
        }

        [SerializeField]
        private SizePartition[] sizeExpansionPartions;

        [SerializeField]
        private GameObject walls;

        [SerializeField]
        private float setBuffer;

        [SyncVar(hook = "TargetMultiplierChanged")]
        private float targetMultiplier;

        private float trueTargetMultiplier;
        private Vector2 targetVector;

        private float lerpSpeed = 1;
        private float secondaryLerpSpeed = 0.05f;

        /// <summary>
        /// Set by the most recent Awake, so the last instance to wake is the one other code
        /// reaches.
        /// </summary>
        public static LevelSizeManager Instance { get; set; }

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            if (NetworkServer.active)
                targetMultiplier = 1.5f;
            else
            {
                // Clients apply the current synced value at once, so the walls start at the target
                // size instead of easing toward it.
                walls.transform.localScale = new Vector2(targetMultiplier, targetMultiplier);
            }

            targetVector = new Vector2(targetMultiplier, targetMultiplier);
        }

        public void SetTargetMultiplier(float multiplier)
        {
            TargetMultiplierChanged(multiplier);
        }

        private void TargetMultiplierChanged(float newTarget)
        {
            targetMultiplier = newTarget;
            targetVector = new Vector2(targetMultiplier, targetMultiplier);
        }

        private void Update()
        {
            float distance = Better.Difference(walls.transform.localScale.x, targetMultiplier);
            if (distance > 0.001f)
            {
                // The step is lerpSpeed times the frame time. For example, 1 × 0.0167 at 60 fps
                // moves about 1.7% of the remaining gap per frame, so the motion slows as it nears
                // the target.
                walls.transform.localScale = Vector2.Lerp(walls.transform.localScale, targetVector, lerpSpeed * Time.deltaTime);
            }
            else
            {
                walls.transform.localScale = new Vector2(targetMultiplier, targetMultiplier);
            }
        }
    }
}
