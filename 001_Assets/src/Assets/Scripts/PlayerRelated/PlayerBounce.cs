/*
 * On the server, pushes two players apart when their trigger colliders touch, with a cooldown for
 * each player.
 */
using Assets.Scripts.PlayerRelated.Control;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated
{
    public class PlayerBounce : MonoBehaviour
    {
        [SerializeField]
        private string playerTag = "Player";
        [SerializeField]
        private float bumpMultiplier;
        [SerializeField]
        private PlayerMovement mover;
        [SerializeField]
        private float timeBetweenBounces;
        [SerializeField]
        private float bumpDistance;
        [SerializeField]
        private Transform body;
        private float nextBounceTime;

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Both players' triggers fire on contact, but the first call sets both cooldowns, so
            // the second returns here as long as timeBetweenBounces is above zero.
            if (!NetworkServer.active || other.tag != playerTag || Time.time < nextBounceTime)
                return;

            var otherBounce = other.GetComponent<PlayerBounce>();
            if (otherBounce != null)
                BouncePlayers(this, otherBounce);
        }
        static void BouncePlayers(PlayerBounce first, PlayerBounce second)
        {
            // Pushed apart far enough to travel bumpDistance, and harder the faster they met
            Vector2 away = ((Vector2)first.body.position - (Vector2)second.body.position).normalized;
            // Relative speed: velocities (3,0) and (-1,0) give 4; with bumpMultiplier 0.5,
            // bumpDistance 2 and BumpRecovery 1, the bump size is 4*0.5+2*1 = 4.
            float speed = (first.mover.GetResultVelocity() - second.mover.GetResultVelocity()).magnitude;
            first.mover.AddBump(away * (speed * first.bumpMultiplier + first.bumpDistance * first.mover.BumpRecovery), false);
            second.mover.AddBump(-away * (speed * second.bumpMultiplier + second.bumpDistance * second.mover.BumpRecovery), false);
            first.nextBounceTime = Time.time + first.timeBetweenBounces;
            second.nextBounceTime = Time.time + second.timeBetweenBounces;
        }
    }
}
