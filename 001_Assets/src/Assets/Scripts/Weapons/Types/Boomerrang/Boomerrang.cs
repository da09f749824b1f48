/*
 * Server-side flight of a thrown boomerang. Update moves it along its up axis at moveSpeed plus
 * the thrower's velocity. UpdateSpeed, invoked every timeBeforeReturn / numIntervals seconds,
 * lowers the speed while outbound and raises it returnSpeedFactor times as fast once returning.
 * After timeBeforeReturn it steers its Z angle toward the owner's body. It is destroyed when it
 * comes back within collectionDistance, strays beyond maxSeperationDistance, loses its owner, or
 * reaches maxLifeTime.
 */
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.Utilities;

using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons.Types.Boomerrang
{
    public class Boomerrang : NetworkBehaviour, PhysicalObject
    {
        private GameObject owner;
        private Vector3 currentAngle;

        [SerializeField]
        private float rotateSpeed;
        [SerializeField]
        private float timeBeforeReturn;
        private float invokeTime;
        private float decrementAmount;

        [SerializeField]
        private BoomerrangReciever reciever;

        private bool isReturning;

        float time;

        [SerializeField]
        private float returnSpeedFactor = 1.5f;
        [SerializeField]
        private float moveSpeed = 16;
        [SerializeField]
        private int numIntervals = 10;
        [SerializeField]
        private float maxLifeTime = 4, maxSeperationDistance = 35, collectionDistance = 0.3f;

        Vector3 playerVelocity = Vector3.zero;
        /// <summary>
        /// Only the unit heading, not scaled by moveSpeed and without the thrower's velocity.
        /// </summary>
        public Vector2 Velocity { get { return transform.up; } }

        void Start()
        {
            // A hard lifetime cap that applies whatever the return logic is doing.
            Destroy(gameObject, maxLifeTime);
            currentAngle = transform.eulerAngles;
            time = timeBeforeReturn;
            // Example: timeBeforeReturn 1, numIntervals 10 and moveSpeed 16 give a tick every 0.1
            // s that removes 1.6, so the speed falls to about 0 near the turn and then grows by
            // 2.4 per tick.
            invokeTime = timeBeforeReturn / numIntervals;
            decrementAmount = moveSpeed / numIntervals;
            InvokeRepeating("UpdateSpeed", invokeTime, invokeTime);
        }

        /// <summary>
        /// Stored once and added to every frame's movement on both legs of the flight.
        /// </summary>
        public void AddPlayersVelocity(Vector2 velocity) { playerVelocity = velocity; }

        void UpdateSpeed()
        {
            if (!isReturning)
            {
                moveSpeed -= decrementAmount;
            }
            else
            {
                moveSpeed += decrementAmount * returnSpeedFactor;
            }
        }

        public void SetOwner(GameObject master)
        {
            // The owner is the player's body object from GetPlayerVisualTransform, not the object
            // passed in, so steering and distances use the body.
            owner = master.GetComponent<GetPlayerVisualTransform>().GetPlayersBodyTransform().gameObject;
        }

        void CalculateHeading()
        {
            //The dir the player will spin to always return to the player
            Vector2 direction = (Vector2)owner.transform.position - (Vector2)transform.position;
            // Atan2(x, y) measures clockwise from +Y, and negating it gives Unity's
            // counterclockwise Z, so the up axis turns toward the owner; an owner straight to the
            // right gives 90, so the target Z is -90.
            float angle = Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg;
            // X and Y ease back to 0, and Z closes a deltaTime * rotateSpeed fraction of the gap
            // each frame; LerpAngle takes the short way round.
            currentAngle = new Vector3(Mathf.LerpAngle(currentAngle.x, 0, Time.deltaTime), Mathf.LerpAngle(currentAngle.y, 0, Time.deltaTime), Mathf.LerpAngle(currentAngle.z, -1 * angle, Time.deltaTime * rotateSpeed));
            transform.eulerAngles = currentAngle;
        }

        [ServerCallback]
        void Update()
        {
            if (!NetworkServer.active) return;
            // Destroyed once the owner object is gone, since steering and the distance checks need
            // it.
            if (owner == null) { Destroy(gameObject); return; }

            if (!isReturning)
            {
                time -= Time.deltaTime;
                if (time <= 0)
                {
                    isReturning = true;
                }
            }
            if (isReturning)
                CalculateHeading();

            Vector2 finalVelocity = transform.up * moveSpeed + playerVelocity;

            //Move its position
            transform.position += (Vector3)finalVelocity * Time.deltaTime;

            CheckOnDistance();
        }

        void CheckOnDistance()
        {
            float dist = Vector2.Distance(owner.transform.position, transform.position);
            // Collection counts only on the return leg, so being near the owner at launch does not
            // remove it.
            if (isReturning && dist < collectionDistance)
            {
                Destroy(gameObject);
            }
            if (dist > maxSeperationDistance)
            {
                Destroy(gameObject);
            }
        }
    }
}
