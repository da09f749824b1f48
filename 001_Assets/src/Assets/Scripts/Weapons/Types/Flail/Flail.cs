/*
 * Makes the flail a separate networked ball. On the server, the weapon spawns the ball one frame
 * after starting and binds it to the owning player. It then applies damage and knockback whenever
 * the ball reports a hit. Fire does nothing because the ball's motion causes the damage, and
 * destroying the weapon also destroys the ball.
 */
using UnityEngine;
using System.Collections;
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.PlayerRelated.Control;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons.Types.Flail
{
    /// <summary>
    /// Weapon representing a flail that spins around.
    /// </summary>
    public class Flail : Weapon
    {
        [SerializeField]
        private GameObject ballPrefab;
        [SerializeField]
        private float damagePerSpeed;
        [SerializeField]
        private Vector3 spawnOffset;

        private FlailBall ball;

        public override void StartWeaponServer()
        {
            base.StartWeaponServer();
            StartCoroutine(CreateBall());
        }

        private IEnumerator CreateBall()
        {
            // Spawning happens one frame after StartWeaponServer returns.
            yield return 0;
            GameObject ballInstance = Instantiate(ballPrefab, transform.position + spawnOffset, Quaternion.identity);
            ball = ballInstance.GetComponent<FlailBall>();
            ball.Player = Player;
            ball.onHit += Strike;
            // The fallback position gives clients a rope end if the player object is lost.
            ball.FallbackPlayer = Player.transform.position;
            NetworkServer.Spawn(ballInstance);
        }

        public override void Fire(Vector2 v)
        {
        }

        private void Strike(PlayerHealthManager player)
        {
            // Damage scales with the ball's speed. A speed of 8 with damagePerSpeed 1.5 gives 12.
            int damage = Mathf.RoundToInt(ball.Velocity.magnitude * damagePerSpeed);
            player.TakeDamage(Player, DamageSourceName, damage, true);
            var control = player.GetComponent<PlayerMovement>();
            // Knockback pushes along the ball's direction of travel, scaled by its speed and by
            // Knockback.
            control.AddBump(ball.Velocity * Knockback, false);
        }

        private void OnDestroy()
        {
            // Also covers OnDestroy running before CreateBall has assigned the ball.
            if (this != null && ball != null && ball.gameObject != null)
                Destroy(ball.gameObject);
            StopAllCoroutines();
        }
    }
}
