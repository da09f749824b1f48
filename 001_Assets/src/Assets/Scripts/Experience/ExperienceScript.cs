/*
 * Implements an experience pickup that the server credits and clients animate. When a server is
 * active, Awake removes the pickup's child objects and its spinning and moving components.
 * StartVaccume starts two coroutines that wait for the same curve duration. The server one waits,
 * then credits the target's PlayerExperienceManager and network-destroys the pickup. The client
 * one, started by RPC, lerps the pickup toward the target. Credit is only given once the delay
 * begun in Start has set the collectible flag. Removal is scheduled either by SetLifeTime or, if
 * that has not run, by DestroyOverTime.
 */
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.PowerUpRelated;
using Assets.Scripts.SceneElements;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.World;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Experience
{
    public class ExperienceScript : NetworkBehaviour
    {
        /// <summary>
        /// The curve's Duration sets how long both vacuum coroutines run. Its value at each elapsed
        /// time is the lerp fraction from the start point to the target, so a value of 1 at the end
        /// puts the pickup on the target.
        /// </summary>
        [SerializeField]
        [Header("Collection Related")]
        private AnimationCurve vaccumeMovement;

        /// <summary>
        /// The amount handed to IntakeExperience when the pickup is collected. It can be
        /// overwritten through SetExperienceValue, as spawn points do.
        /// </summary>
        [Header("XP Value")]
        [SerializeField]
        private int experienceWorth;

        [SerializeField]
        [Header("Wall related")]
        private SceneElementReference walls;

        /// <summary>
        /// Raised on the server with the root target, only after the experience is credited and
        /// NetworkServer.Destroy has been called.
        /// </summary>
        public event Action<GameObject> OnCollected;

        [Header("References")]
        [SerializeField]
        private ExperienceMover reciever;

        [Header("Velocity Related")]
        [SerializeField]
        private float maxDistance;

        [SerializeField]
        private float lerpSpeed;

        /// <summary>
        /// Seconds after Start before collectible becomes true. A server vacuum that finishes
        /// earlier credits nothing and leaves the pickup in place.
        /// </summary>
        [SerializeField]
        private float timeUntilCollectible = .25f;

        private bool canBeSucked = true;

        public bool CanBeSucked
        {
            get { return canBeSucked; }
            set { canBeSucked = value; }
        }

        private Vector2 velocity;

        public Vector2 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }

        /// <summary>
        /// SetLifeTime removes the pickup after lifeTime plus a random extra up to
        /// lifeTimeMaxAddition. With the defaults that is 30 to 60 seconds.
        /// </summary>
        [Header("Lifetime")]
        [SerializeField]
        private float lifeTime = 30.0f;
        [SerializeField]
        private float lifeTimeMaxAddition = 30.0f;
        /// <summary>
        /// DestroyOverTime picks its delay from this range, which is 600 to 900 seconds by default.
        /// </summary>
        [SerializeField]
        private float nonEmittLifeMin = 600.0f;
        [SerializeField]
        private float nonEmittLifeMax = 900.0f;

        /// <summary>
        /// The root object of the most recent vacuum target. It is set on the server and on
        /// clients.
        /// </summary>
        private GameObject associatedPlayer;

        public bool NaturallySpawned { get; set; }


        private WallBoundaries boundary;

        private void Awake()
        {
            // Only runs where a server is active. There the pickup keeps no children and no
            // spinning or mover components, so the visual animation is left to client copies.
            if (NetworkServer.active)
            {
                foreach (Transform child in transform)
                    Destroy(child.gameObject);
                Destroy(GetComponent<SpinningScript>());
                Destroy(GetComponent<ExperienceMover>());
            }
        }

        // Use this for initialization
        IEnumerator Start()
        {
            // Begins the collectibility delay on every instance as soon as it starts.
            SetExperienceCollectible();

            //Why doesn't unity allow Scenelements to be defined on prefabs outside the scene? Or just references of components...
            boundary = SceneElements.SceneElements.Get(walls).GetComponent<WallBoundaries>();

            yield break;
        }

        private bool deathAlreadySet = false;

        [ClientRpc]
        public void RpcUpdateDesiredPosition(Vector2 position, float speed)
        {
            reciever.UpdateDesiredPosition(position, speed);
        }

        //Moves the experience to a random spot around it, clients lerp it there
        public void Scatter()
        {
            // Picks a point within maxDistance of the current position. The server snaps there at
            // once, while clients are told to lerp toward it at lerpSpeed.
            Vector2 position = (Vector2)transform.position + UnityEngine.Random.insideUnitCircle * maxDistance;
            transform.position = position;
            RpcUpdateDesiredPosition(position, lerpSpeed);
        }

        public void DestroyOverTime()
        {
            // Skips scheduling the long removal when SetLifeTime has already scheduled the shorter
            // natural one.
            if (!deathAlreadySet)
            {
                float exisence = UnityEngine.Random.Range(nonEmittLifeMin, nonEmittLifeMax);
                Destroy(gameObject, exisence);
            }
        }

        public void SetLifeTime()
        {
            //Setting natural lifetime here
            float existence = lifeTime;
            existence += UnityEngine.Random.Range(0.0f, lifeTimeMaxAddition);
            Destroy(gameObject, existence);
            deathAlreadySet = true;
        }

        public GameObject GetAssociatedPlayer()
        {
            return associatedPlayer;
        }

        bool collectible = false;

        public void SetExperienceCollectible()
        {
            StartCoroutine(makeEnabled());
        }

        /// <summary>
        /// Skips the timed delay, making the pickup collectible immediately.
        /// </summary>
        public void ForceEnabled()
        {
            collectible = true;
            canBeSucked = true;
        }

        IEnumerator makeEnabled()
        {
            yield return new WaitForSeconds(timeUntilCollectible);
            ForceEnabled();
        }

        public void StartVaccume(GameObject target)
        {

            //We need the root object for comparisonb>!
            target = target.transform.root.gameObject;

            // The server coroutine credits and removes the pickup. The RPC runs the matching
            // animation on clients with the same root target.
            StartCoroutine(ServerVaccume(target));
            RpcStartVaccume(target);
        }

        [ClientRpc]
        void RpcStartVaccume(GameObject target)
        {
            StartCoroutine(Vaccume(target));
        }

        IEnumerator ServerVaccume(GameObject target)
        {

            associatedPlayer = target;

            // Waiting the curve's full duration makes the server's removal line up with the client
            // animation reaching the target.
            yield return new WaitForSeconds(vaccumeMovement.Duration());

            // The target was destroyed during the wait, so the pickup is removed without giving
            // any experience.
            if (target == null)
            {
                NetworkServer.Destroy(gameObject);
                yield break;
            }

            if (collectible)
            {
                // The component is looked up on the root object chosen in StartVaccume.
                PlayerExperienceManager manager = target.GetComponent<PlayerExperienceManager>();
                manager.IntakeExperience(GetExperienceValue());
                
                NetworkServer.Destroy(gameObject);
                if (OnCollected != null)
                {
                    OnCollected(target);
                }
            }
        }

        IEnumerator Vaccume(GameObject target)
        {

            // On a client, a missing target destroys only the local copy.
            if(target == null)
            {
                Destroy(gameObject);
                yield break;
            }

            associatedPlayer = target;
            reciever.StartVaccume();

            float duration = vaccumeMovement.Duration();
            float time = 0.0f;

            Vector2 start = transform.position;
            Transform end = target.transform;

            while (time < duration)
            {

                // Unity's overloaded null check is true once this pickup or the target has been
                // destroyed, for example when the server's destroy reaches this client, so the
                // loop stops instead of touching a dead object.
                if ( this == null || transform == null || end == null)
                {
                    yield break;
                }

                time += Time.deltaTime;
                // The start point is fixed, but end.position is read every frame, so a moving
                // target is followed. For example, a curve value of 0.5 places the pickup halfway
                // between start and the target's current position.
                float progress = vaccumeMovement.Evaluate(time);
                transform.position = Vector2.Lerp(start, end.position, progress);

                // Yielding 0 resumes the loop on the next frame.
                yield return 0;
            }
        }


        public int GetExperienceValue()
        {
            return experienceWorth;
        }

        public void SetExperienceValue(int worth)
        {
            experienceWorth = worth;
        }

        [ServerCallback]
        private void OnDestroy()
        {
            if(!NetworkServer.active)
            {
                return;
            }
        }
    }
}
