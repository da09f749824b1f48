/*
 * Gives each cluster shell an area blast. When the base projectile calls CalculateAOE, players
 * within blastRadius that the shell has not already contacted take damage that falls off linearly
 * with distance.
 */
using Assets.Scripts.PlayerRelated;
using UnityEngine;

namespace Assets.Scripts.Weapons.Types.ClusterBomb
{
    public class ClusterProjectileChild : ProjectileScript
    {
        [SerializeField]
        private float blastRadius = 2f;
        [SerializeField]
        private int maxAOEDamage = 20;
        [SerializeField]
        private LayerMask explposionMask = -1;

        protected override void CalculateAOE()
        {
            foreach (Collider2D hit in Physics2D.OverlapCircleAll(transform.position, blastRadius, explposionMask))
            {
                GameObject player = hit.transform.root.gameObject;
                if (player.tag != "Player" || contactedPlayers.Contains(player))
                    continue;

                float distance = Vector2.Distance(transform.position, player.transform.position);
                // With maxAOEDamage 20 and blastRadius 2, a player 1 unit away takes 20 × 0.5 =
                // 10. At the edge or beyond, the damage is 0.
                int damage = Mathf.RoundToInt(maxAOEDamage * (1 - Mathf.Clamp01(distance / blastRadius)));
                player.GetComponent<PlayerHealthManager>().TakeDamage(AssociatedPlayer, DamageSourceName, damage, true);
            }
        }
    }

}
