/*
 * Client-side replica of a homing missile that reproduces the server's motion rule locally instead
 * of receiving positions. The server supplies the starting angle through a SyncVar, and the launch
 * delay and current target through RPCs. The client then runs the same straight launch phase,
 * heading easing and forward movement every frame. Clients do no searching or detaching of their
 * own and only follow what the RPCs set.
 */
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.Utilities;
using Assets.Scripts.PlayerRelated;

namespace Assets.Scripts.Weapons.Types.HomingMissile
{
    public class HomingMissileReciever : NetworkBehaviour
    {
        private GameObject target;
        
        [SyncVar(hook = "OnAngleChange")]
        private float angle;

        [SerializeField]
        private float moveSpeed;
        [SerializeField]
        private float moveSpeedBeforeSearch;
        [SerializeField]
        private float rotateSpeed;
        [SerializeField]
        private float timeBeforeSearch = 1f;

        private Vector3 currentAngle;

        private bool inInitialLaunch = true;

        private void Start()
        {
            currentAngle = transform.eulerAngles;
        }

        public float Angle
        {
            set { angle = value; }
        }

        /// <summary>
        /// Hook for the synced angle: it applies the value as a pure Z rotation and resets
        /// currentAngle, so later easing starts from it. The field is assigned here because a UNet
        /// hook replaces the automatic SyncVar assignment.
        /// </summary>
        void OnAngleChange(float _angle)
        {
            angle = _angle;
            transform.eulerAngles = new Vector3(0, 0, angle);
            currentAngle = transform.eulerAngles;
        }

        private void CalculateHeading()
        {

            Vector2 heading = target.transform.position - transform.position;
            float finalAngle = Mathf.Atan2(heading.x, heading.y) * Mathf.Rad2Deg;
            currentAngle = new Vector3(
                Mathf.LerpAngle(currentAngle.x, 0, Time.deltaTime),
                Mathf.LerpAngle(currentAngle.y, 0, Time.deltaTime),
                Mathf.LerpAngle(currentAngle.z, -1 * finalAngle, Time.deltaTime * rotateSpeed));
            transform.eulerAngles = currentAngle;
        }
        [ClientRpc]
        public void RpcSetTime(float time)
        {
            timeBeforeSearch = time;
        }

        [ClientRpc]
        public void RpcSetTarget(GameObject _target)
        {
            // Resolves the body transform locally, matching the object the server steers toward.
            target = _target.GetComponent<GetPlayerVisualTransform>().GetPlayersBodyTransform().gameObject;
        }

        [ClientRpc]
        public void RpcClearTarget()
        {
            target = null;
        }

        [ClientCallback]
        private void Update()
        {
            // Returns on the server, host included, because HomingMissileProjectile already moves
            // the object there.
            if (!NetworkClient.active || isServer)
                return;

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
