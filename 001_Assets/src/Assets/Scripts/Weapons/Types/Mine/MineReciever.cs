/*
 * Moves a mine on each client. Server RPCs give it a player or a portal to home toward, and every
 * client frame it eases toward that object while spinning. Speed resets to moveSpeed whenever a
 * new target or portal is set. While it chases a player, speed then drops by speedDeduction every
 * updateSpeedInterval seconds until it reaches minSpeed.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons.Types.Mine
{
    public class MineReciever : NetworkBehaviour
    {
        [SerializeField]
        private float spinSpeed = 150f;
        [SerializeField]
        private float moveSpeed;
        [SerializeField]
        private float updateSpeedInterval = 0.25f;
        [SerializeField]
        private float speedDeduction = 0.1f;
        [SerializeField]
        private float minSpeed = 0.25f;

        private GameObject target;
        private GameObject portal;
        private float currentSpeed;
        /// <summary>
        /// Time.time after which the next speed reduction may happen while chasing a player.
        /// </summary>
        private float nextSpeedUpdateInterval;

        [ClientRpc]
        public void RpcClearTarget()
        {
            target = null;
        }

        [ClientRpc]
        public void RpcSetTarget(GameObject _target)
        {
     
            // The mine homes on the player's body transform, not on the object sent over the
            // network.
            this.target = _target.GetComponent<PlayerRelated.GetPlayerVisualTransform>().GetPlayersBodyTransform().gameObject;

            this.currentSpeed = this.moveSpeed;
            // The first reduction is scheduled one interval after the target is set.
            this.nextSpeedUpdateInterval = Time.time + this.updateSpeedInterval;
        }

        [ClientRpc]
        public void RpcSetPortal(GameObject _portal)
        {
            this.portal = _portal;
            // Setting a portal does not reschedule speed reductions, and Update only decays speed
            // while a player target is set.
            this.currentSpeed = this.moveSpeed;
        }

        void UpdateSpeed()
        {
            this.currentSpeed -= this.speedDeduction;

            // Speed is clamped at minSpeed: for example 0.3 minus 0.1 gives 0.2, which becomes
            // 0.25.
            if(this.currentSpeed < minSpeed)
            {
                this.currentSpeed = minSpeed;
                this.CancelInvoke();
            }
        }

        [ClientCallback]
        void Update()
        {
            if(!NetworkClient.active)
            {
                return;
            }

            if(this.target != null)
            {
                // The Lerp fraction is deltaTime times speed. At speed 5 and 0.02 s per frame, the
                // mine covers 10% of the remaining distance each frame, so it slows as it closes
                // in. Vector3.Lerp clamps fractions above 1 to the target.
                float speed = Time.deltaTime * this.currentSpeed;
                this.transform.position = Vector3.Lerp(this.transform.position, this.target.transform.position, speed);

                if (this.currentSpeed > minSpeed && Time.time > this.nextSpeedUpdateInterval)
                {
                    this.nextSpeedUpdateInterval = Time.time + this.updateSpeedInterval;
                    UpdateSpeed();
                }
            }

            // If both a target and a portal are set, both moves run in the same frame.
            if(this.portal != null)
            {
                float speed = Time.deltaTime * this.currentSpeed;
                this.transform.position = Vector3.Lerp(this.transform.position, this.portal.transform.position, speed);
            }

            // The spin runs every client frame even without a target, at spinSpeed degrees per
            // second about the z axis.
            this.transform.Rotate(Vector3.forward, this.spinSpeed * Time.deltaTime);
        }
    }
}
