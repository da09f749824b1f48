/*
 * Server-side flight of a homing missile. It first flies straight at moveSpeedBeforeSearch until
 * timeBeforeSearch has counted down. After that it polls every updatePhysicsInterval seconds for
 * an enemy player within searchRadius. Once it has a target it turns toward the target's body each
 * frame, and it drops the target if it gets farther than detachDistance. Target changes go to
 * clients through HomingMissileReciever RPCs, and clients repeat the same motion locally.
 */
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.Utilities;
using Assets.Scripts.PlayerRelated;


namespace Assets.Scripts.Weapons.Types.HomingMissile
{
    public class HomingMissileProjectile : NetworkBehaviour, PhysicalObject
    {
        private Vector2 direction;

        [SerializeField]
        private float moveSpeed;
        [SerializeField]
        private float moveSpeedBeforeSearch;
        [SerializeField]
        private float rotateSpeed;
        [SerializeField]
        private float timeBeforeSearch = 1f;

        private GameObject target;

        private Vector3 currentAngle;

        [SerializeField]
        private HomingMissileReciever reciever;

        public GameObject AssociatedPlayer { get; set; }

        private float nextUpdatePhysicsInterval;

        [SerializeField]
        private float detachDistance = 30f;

        [SerializeField]
        private float searchRadius = 20f;

        private bool inInitialLaunch = true;

       public LayerMask chainMask = ~0;

       public float SearchRadius
       {
           get { return searchRadius; }
           set { searchRadius = value; }
       }

       /// <summary>
       /// Setting this also sends RpcSetTime, so the object must already be spawned on the network
       /// when it is assigned.
       /// </summary>
       public float TimeBeforeSearch
       {
           get { return timeBeforeSearch; }
           set {timeBeforeSearch= value;
               reciever.RpcSetTime(timeBeforeSearch);
           }
       }
        [SerializeField]
        private float updatePhysicsInterval = 0.2f;

        /// <summary>
        /// Reports moveSpeed even while the slower launch speed is actually moving the missile.
        /// </summary>
        public Vector2 Velocity
        {
            get { return transform.up * moveSpeed; }
        }

        private void Start()
        {
            currentAngle = transform.eulerAngles;
        }



        private void CalculateHeading()
        {
            Vector2 heading = target.transform.position - transform.position;
            // Atan2(x, y) gives the heading's angle clockwise from world up, and negating it turns
            // that into a Z rotation. For a target straight to the right, heading (1, 0) gives 90,
            // so Z eases toward -90, where transform.up points along +x.
            float finalAngle = Mathf.Atan2(heading.x, heading.y) * Mathf.Rad2Deg;
            // X and Y ease back to zero. Z eases toward the target angle by rotateSpeed*deltaTime
            // of the remaining difference each frame.
            currentAngle = new Vector3(
                Mathf.LerpAngle(currentAngle.x, 0, Time.deltaTime),
                Mathf.LerpAngle(currentAngle.y, 0, Time.deltaTime),
                Mathf.LerpAngle(currentAngle.z, -1* finalAngle, Time.deltaTime * rotateSpeed));
            transform.eulerAngles = currentAngle;
        }

        private void FindTarget()
        {

            Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, searchRadius, chainMask);

            GameObject closestTarget = null;

            // Takes the first collider whose root object is tagged Player and isn't the shooter,
            // in the order OverlapCircleAll returns them. No distances are compared.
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
                // The server steers at the player's body transform. The RPC sends the root object,
                // and each client resolves the body itself.
                target = closestTarget.GetComponent<GetPlayerVisualTransform>().GetPlayersBodyTransform().gameObject;
                reciever.RpcSetTarget(closestTarget);
            }
        }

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

        [ServerCallback]
        private void Update()
        {
            if (!NetworkServer.active)
                return;
            // Searching is blocked during the initial launch and throttled to once per
            // updatePhysicsInterval.
            if (target == null && !inInitialLaunch && Time.time > nextUpdatePhysicsInterval)
            {
                nextUpdatePhysicsInterval = Time.time + updatePhysicsInterval;
                FindTarget();
            }
            if (target != null)
            {
                CheckOnTarget();
            }

            if (target != null)
            {
                CalculateHeading();
            }

            Vector2 velocity;

            if (inInitialLaunch)
            {
                velocity = transform.up * moveSpeedBeforeSearch;
                timeBeforeSearch -= Time.deltaTime;

                if (timeBeforeSearch <= 0)
                {
                    inInitialLaunch = false;
                }
            }
            else
            {
                velocity = transform.up * moveSpeed;
            }

            transform.position += (Vector3)velocity * Time.deltaTime;
        }

    }
}
