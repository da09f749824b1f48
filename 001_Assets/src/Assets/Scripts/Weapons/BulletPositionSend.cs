/*
 * Moves a projectile each frame by its synced velocity. With a synced target set, it turns the
 * velocity toward the target and keeps its speed.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
    public class BulletPositionSend : NetworkBehaviour
    {
        [SyncVar]
        private Vector2 velocity;

        [SyncVar]
        private GameObject target;

        public Vector2 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }

        public void SetTarget(GameObject target)
        {
            this.target = target;
        }

        public void ResetVelocity()
        {
            Velocity = Vector2.zero;
        }

        void Update()
        {
            if (target != null)
            {
                // With speed 10 and the target at 45 degrees up and right, this gives about (7.07,
                // 7.07); a zero velocity stays zero.
                velocity = ((Vector2)(target.transform.position - transform.position)).normalized * velocity.magnitude;
            }
            transform.position += (Vector3)(velocity * Time.deltaTime);
        }
    }
}
