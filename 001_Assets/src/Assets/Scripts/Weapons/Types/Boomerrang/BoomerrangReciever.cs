/*
 * Client-side copy of the boomerang's flight. Each client runs its own speed schedule, return
 * timer and steering toward the owner in Update. It starts from the angle, owner and thrower
 * velocity that the server sends through the angle SyncVar and ClientRpcs. Its serialized
 * moveSpeed, timeBeforeReturn, numIntervals, rotateSpeed and returnSpeedFactor must match the
 * Boomerrang values for the two motions to agree.
 */
using Assets.Scripts.PlayerRelated;

using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons.Types.Boomerrang
{
    public class BoomerrangReciever : NetworkBehaviour
    {
        private GameObject owner;
        /// <summary>
        /// The hook writes angle itself, since a UNet SyncVar hook takes over the assignment. It
        /// then applies the value as the Z rotation and resets currentAngle, so steering eases from
        /// there.
        /// </summary>
        [SyncVar(hook = "OnAngleChange")]
        private float angle;

        [SerializeField]
        private float moveSpeed;
        [SerializeField]
        private float rotateSpeed;
        [SerializeField]
        private float timeBeforeReturn;
        float invokeTime;
        float decrementAmount;

        Vector3 playerVelocity = Vector3.zero;

        float time;

        public Vector3 currentAngle;

        bool isReturning;

        [SerializeField]
        private float returnSpeedFactor = 1.5f;
        [SerializeField]
        private int numIntervals = 10;

        void Start()
        {
            currentAngle = transform.eulerAngles;
            time = timeBeforeReturn;
            // Uses the same schedule as Boomerrang, computed at Start on each client from this
            // component's own fields.
            invokeTime = timeBeforeReturn / numIntervals;
            decrementAmount = moveSpeed / numIntervals;
            InvokeRepeating("UpdateSpeed", invokeTime, invokeTime);
        }

        /// <summary>
        /// The thrower's velocity, added to every frame's movement on this client.
        /// </summary>
        [ClientRpc]
        public void RpcAddPlayersVelocity(Vector2 velocity) { playerVelocity = velocity; }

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

        /// <summary>
        /// Set on the server; writing the SyncVar sends the angle to clients, whose hook rotates
        /// the object.
        /// </summary>
        public float Angle { set { angle = value; } }

        void OnAngleChange(float _angle)
        {
            angle = _angle;
            transform.eulerAngles = new Vector3(0, 0, angle);
            currentAngle = transform.eulerAngles;
        }

        /// <summary>
        /// Sets the full rotation directly on clients, which also resets the point that steering
        /// eases from.
        /// </summary>
        [ClientRpc]
        public void RpcSetAngle(Vector3 vec)
        {
            currentAngle = vec;
            transform.eulerAngles = currentAngle;
        }

        void CalculateHeading()
        {
            // Until RpcSetOwner or SetOnwer has set an owner, the heading is left alone and the
            // boomerang keeps flying straight.
            if(owner != null)
            {
                //The dir the player will spin to always return to the player
                Vector2 direction = (Vector2)owner.transform.position - (Vector2)transform.position;
                // The same angle as in Boomerrang: Atan2(x, y) is clockwise from +Y, so its
                // negation is the Z angle that points the up axis at the owner.
                float angle = Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg;
                currentAngle = new Vector3(Mathf.LerpAngle(currentAngle.x, 0, Time.deltaTime), Mathf.LerpAngle(currentAngle.y, 0, Time.deltaTime), Mathf.LerpAngle(currentAngle.z, -1 * angle, Time.deltaTime * rotateSpeed));
                transform.eulerAngles = currentAngle;
            }
        }

        [ClientRpc]
        public void RpcSetOwner (GameObject master)
        {
            owner = master.GetComponent<GetPlayerVisualTransform>().GetPlayersBodyTransform().gameObject;
        }

        /// <summary>
        /// The local version of RpcSetOwner; both store the player's body object, not master.
        /// </summary>
        public void SetOnwer(GameObject master)
        {
            owner = master.GetComponent<GetPlayerVisualTransform>().GetPlayersBodyTransform().gameObject;
        }

        [ClientCallback]
        void Update()
        {
            // Moves the object only where a client is active.
            if (!NetworkClient.active) return;

            if(!isReturning)
            {
                time -= Time.deltaTime;
                if(time <= 0)
                {
                    isReturning = true;
                }
            }
            if(isReturning)
                CalculateHeading();

            // Speed along the heading plus the thrower's velocity, applied over the frame time.
            Vector2 finalVelocity = transform.up * moveSpeed + playerVelocity;

            //Move its position
            transform.position += (Vector3)finalVelocity * Time.deltaTime;
        }
    }
}
