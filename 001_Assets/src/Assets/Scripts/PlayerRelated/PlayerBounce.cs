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
            if (!NetworkServer.active || other.tag != playerTag || Time.time < nextBounceTime)
                return;

            var otherBounce = other.GetComponent<PlayerBounce>();
            if (otherBounce != null)
                BouncePlayers(this, otherBounce);
        }
        static void BouncePlayers(PlayerBounce a, PlayerBounce b)
        {
            // Pushed apart far enough to travel bumpDistance, and harder the faster they met
            Vector2 away = ((Vector2)a.body.position - (Vector2)b.body.position).normalized;
            float speed = (a.mover.GetResultVelocity() - b.mover.GetResultVelocity()).magnitude;
            a.mover.AddBump(away * (speed * a.bumpMultiplier + a.bumpDistance * a.mover.BumpRecovery), false);
            b.mover.AddBump(-away * (speed * b.bumpMultiplier + b.bumpDistance * b.mover.BumpRecovery), false);
            a.nextBounceTime = Time.time + a.timeBetweenBounces;
            b.nextBounceTime = Time.time + b.timeBetweenBounces;
        }
    }
}
