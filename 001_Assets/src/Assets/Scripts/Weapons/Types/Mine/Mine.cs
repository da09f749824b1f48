/*
 * Server-side behaviour of a mine that drifts toward either a portal or an enemy player and tells
 * clients its choice through MineReciever. While it has neither, it polls for a portal every
 * updatePhysicsIntervalPortal seconds and for a player every updatePhysicsIntervalPlayer seconds.
 * Whichever is found first blocks the other search. A chased player is dropped beyond
 * detachDistance, and the mine slows down over time while chasing. Coming within
 * portalBlowUpDistance of a portal destroys the mine.
 */
using Assets.Scripts.Utilities;
using Assets.Scripts.PlayerRelated;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons.Types.Mine
{
    public class Mine : NetworkBehaviour, PhysicalObject
    {
        private GameObject target;
        private GameObject portal;

        /// <summary>
        /// Current pursuit speed. It stays zero until FindTarget or FindPortal sets it to
        /// moveSpeed.
        /// </summary>
        private float speed;

        [SerializeField]
        private MineReciever reciever;

        #region Interval-Related Variables
        
        private float nextUpdatePhysicsIntervalPortal;
        private float nextUpdatePhysicsIntervalPlayer;
        private float nextSpeedUpdateInterval;
        #endregion

        #region Serialized Fields
        [SerializeField]
        private LayerMask mask = ~0;
        [SerializeField]
        private LayerMask portalMask = ~0;

        [SerializeField]
        private float searchRadius = 7f;
        [SerializeField]
        private float portalRadius = 9f;

        [SerializeField]
        private float moveSpeed = 3f;
        [SerializeField]
        private float detachDistance = 15f;

        [SerializeField]
        private float updateSpeedInterval = 0.25f;

        [SerializeField]
        private float speedDeduction = 0.1f;
        [SerializeField]
        private float minSpeed = 0.25f;

        [SerializeField]
        private float portalBlowUpDistance = 1f;

        [SerializeField]
        private float updatePhysicsIntervalPortal = 0.5f;

        [SerializeField]
        private float updatePhysicsIntervalPlayer = 0.2f;
        #endregion
       
        public GameObject AssociatedPlayer { get; set; }

        public float SearchRadius
        {
            get { return searchRadius; }
            set { searchRadius = value; }
        }

        /// <summary>
        /// Reports moveSpeed, not the decaying speed actually used for movement.
        /// </summary>
        public Vector2 Velocity
        {
            get { return transform.up * moveSpeed; }
        }

        #region Interragation with the world

        private void CheckOnTarget()
        {
            if (target == null)
            {
                reciever.RpcClearTarget();
                return;
            }

            float distanceToTarget = Vector2.Distance(transform.position, target.transform.position);

            if (distanceToTarget > detachDistance)
            {
                target = null;

                reciever.RpcClearTarget();
            }
        }

        private void FindTarget()
        {
            Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, searchRadius, mask);

            GameObject closestTarget = null;

            // Takes the first qualifying collider in the order OverlapCircleAll returns, not the
            // nearest. The server follows the body transform, while clients receive the root
            // object.
            for (int i = 0; i < hitColliders.Length; i++)
            {
                GameObject targetObject = hitColliders[i].transform.root.gameObject;
                if (targetObject.tag != "Player")
                    continue;

                if (targetObject == AssociatedPlayer)
                    continue;

                closestTarget = targetObject;

                break;
            }

            if (closestTarget != null)
            {
                target = closestTarget.GetComponent<GetPlayerVisualTransform>().GetPlayersBodyTransform().gameObject;
                reciever.RpcSetTarget(closestTarget);

                // Each new target restarts the slowdown at full moveSpeed, with the first
                // reduction one updateSpeedInterval later.
                speed = moveSpeed;
                nextSpeedUpdateInterval = Time.time + updateSpeedInterval;
            }
        }

        private void CheckOnPortalEntrance()
        {
            if (portal == null)
                return;

            float distanceToPortal = Vector2.Distance(transform.position, portal.transform.position);

            if (distanceToPortal <= portalBlowUpDistance)
            {
                Destroy(gameObject);
            }
        }

        private void FindPortal()
        {
            Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, portalRadius, portalMask);

            GameObject closestPortal = null;

            // Any collider on portalMask counts as a portal, and the first one returned is used.
            for (int i = 0; i < hitColliders.Length; i++)
            {
                closestPortal = hitColliders[i].transform.gameObject;
                if (closestPortal != null)
                {
                    speed = moveSpeed;
                    portal = closestPortal;
                    reciever.RpcSetPortal(portal);
                    break;
                }
            }
        }

        /// <summary>
        /// With the defaults, speed starts at 3 and drops by 0.1 every 0.25 s. After 27 reductions
        /// it is 0.3, and the 28th gives 0.2, which is clamped to minSpeed 0.25, about 7 s into a
        /// chase.
        /// </summary>
        private void UpdateSpeed()
        {
            speed -= speedDeduction;
            if (speed < minSpeed)
            {
                speed = minSpeed;
                CancelInvoke();
            }
        }

        #endregion

        #region Update

        [ServerCallback]
        
        private void Update()
        {
            if (!NetworkServer.active)
                return;

            // Portal search runs only while there is no target, so a mine already chasing a player
            // ignores portals until that player is dropped.
            if (portal == null)
            {
                if (target == null && Time.time > nextUpdatePhysicsIntervalPortal)
                {
                    nextUpdatePhysicsIntervalPortal = Time.time + updatePhysicsIntervalPortal;
                    FindPortal();
                }
            }
            else
            {
                CheckOnPortalEntrance();
                
            }

            if (target == null && portal == null)
            {
               if (Time.time > nextUpdatePhysicsIntervalPlayer)
                {
                    nextUpdatePhysicsIntervalPlayer = Time.time + updatePhysicsIntervalPlayer;
                    FindTarget();
                }
            }
            
            if (target != null)
            {
                CheckOnTarget();
            }
            

            if (target != null)
            {
                // Lerp moves a fraction speed*deltaTime of the remaining gap each frame, so the
                // mine slows as it closes in. At speed 3 and 0.02 s frames it covers 6% of the
                // gap.
                float step = Time.deltaTime * speed;
                transform.position = Vector3.Lerp(transform.position, target.transform.position, step);
                
                if (speed > minSpeed && Time.time > nextSpeedUpdateInterval)
                {
                    nextSpeedUpdateInterval = Time.time + updateSpeedInterval;
                    UpdateSpeed();
                }
            }

            if (portal != null)
            {
                // Portal pursuit uses the speed FindPortal set and never reduces it, so the mine
                // keeps closing a constant fraction of the gap per frame.
                float step = Time.deltaTime * speed;
                transform.position = Vector3.Lerp(transform.position, portal.transform.position, step);
            }
        }
        #endregion
    }
}
