/*
 * A melee spike weapon driven from the server. Fire lunges the wielder, and Update pokes along the
 * spike's up axis to strike other players, with damage scaled by the wielder's current speed.
 * Client copies switch themselves off in StartWeaponClient.
 */
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.PlayerRelated.Control;

using UnityEngine;

namespace Assets.Scripts.Weapons
{
    public class Spike : Weapon
    {
        [SerializeField]
        private float force, pokeDistance, damage;
        [SerializeField]
        private LayerMask layerMask;

        PlayerMovement movement;

        [SerializeField]
        private float timeBetweenStrikes;
        float nextStrike;

        public override void StartWeaponServer()
        {
            base.StartWeaponServer();
            movement = Player.GetComponent<PlayerMovement>();
        }

        public override void StartWeaponClient()
        {
            base.StartWeaponClient();
            enabled = false;
        }

        public override void Fire(Vector2 velocity)
        {
            // The lunge adds force in the fire direction on top of the fire velocity; for example,
            // velocity (0, 4) with force 6 bumps by (0, 10).
            movement.AddBump(velocity + velocity.normalized * force, false);
        }

        void Update()
        {
            // The cooldown is checked once per frame, so every player on the same ray is struck,
            // and each strike resets nextStrike.
            if (Time.time < nextStrike) return;

            RaycastHit2D[] hits = Physics2D.RaycastAll(transform.position, transform.up, pokeDistance, layerMask);
            foreach (RaycastHit2D hit in hits)
            {
                GameObject player = hit.transform.root.gameObject;
                // Skips the wielder's own colliders by comparing their root with Player.
                if (player == Player) continue;
                // The tag is read from the hit collider's transform, while damage goes to its
                // root.
                if (hit.transform.tag == "Player")
                {
                    Strike(player);
                }
            }
        }

        void Strike (GameObject player)
        {
            PlayerHealthManager hm = player.GetComponent<PlayerHealthManager>();
            if (hm == null) return;

            PlayerMovement playerMove = player.GetComponent<PlayerMovement>();
            if (playerMove == null) return;

            Vector2 resultVelocity = movement.GetResultVelocity();
            // Damage is speed times damage, rounded; moving at 10 with damage 1.5 deals 15.
            hm.TakeDamage(Player, DamageSourceName, Mathf.RoundToInt(resultVelocity.magnitude * damage), true);
            // The target is pushed along the wielder's velocity scaled by Knockback, then
            // KillVelocity is called on the wielder.
            playerMove.AddBump(resultVelocity * Knockback, false);
            movement.KillVelocity();

            nextStrike = Time.time + timeBetweenStrikes;
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, transform.position + transform.up * pokeDistance);
        }
    }
}
