using Assets.Scripts.PlayerRelated.Control;
using UnityEngine;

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

        }
        static void BouncePlayers(PlayerBounce a, PlayerBounce b)
        {
        }
    }
}
