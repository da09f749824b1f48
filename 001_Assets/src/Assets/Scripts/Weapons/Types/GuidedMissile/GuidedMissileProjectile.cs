/*
 * Steers a missile on the server from its owner's live input and streams its state to clients.
 * Launch subscribes to the player's input event, and the latest input vector becomes the desired
 * direction. Each server frame turns the nose toward that direction and moves forward at constant
 * speed. At most once per updateInterval it sends position and velocity through the paired
 * GuidedMissileReceive. OnDestroy unsubscribes from the input event.
 */
using Assets.Scripts.PlayerRelated.Control;
using Assets.Scripts.Utilities;
using UnityEngine;
using UnityEngine.Networking;


namespace Assets.Scripts.Weapons.Types.GuidedMissile
{
    [RequireComponent(typeof(GuidedMissileReceive))]
    public class GuidedMissileProjectile : NetworkBehaviour, PhysicalObject
    {
        [SerializeField]
        private float moveSpeed;
        [SerializeField]
        private float rotateSpeed;
        [SerializeField]
        private float updateInterval;
        private NetworkPlayerInput playerInput;

        private Vector2 direction;

        private float nextUpdate;

        private GuidedMissileReceive receiver;

        public Vector2 Velocity
        {
            get { return transform.up * moveSpeed; }
        }

        /// <summary>
        /// This must run before the first Update and before the object is destroyed, since both use
        /// the receiver and input stored here.
        /// </summary>
        public void Launch(NetworkPlayerInput input)
        {
            playerInput = input;
            input.OnInputReceived += InputReceived;
            receiver = GetComponent<GuidedMissileReceive>();
        }

        private void InputReceived(Vector2 input, uint id)
        {
            direction = input;
        }


        [ServerCallback]
        private void Update()
        {
            if (!NetworkServer.active)
                return;

            // MoveTowards limits the change of the up vector to rotateSpeed*deltaTime per frame,
            // so the missile turns gradually instead of snapping.
            transform.up = Vector3.MoveTowards(transform.up, direction, rotateSpeed * Time.deltaTime);

            Vector2 velocity = transform.up * moveSpeed;
            transform.position += (Vector3)velocity * Time.deltaTime;

            if (Time.time > nextUpdate)
            {
                nextUpdate = Time.time + updateInterval;
                receiver.RpcUpdate(transform.position, velocity);
            }
        }

        [ServerCallback]
        private void OnDestroy()
        {
            if (!NetworkServer.active)
                return;

            playerInput.OnInputReceived -= InputReceived;
        }
    }
}
