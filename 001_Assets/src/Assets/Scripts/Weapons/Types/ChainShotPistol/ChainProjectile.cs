/*
 * Redirects a projectile from one player to the next. Each time the base projectile calls
 * CheckOnChainTargets, the projectile loses some damage and uses up one chain. It then searches a
 * circle around itself for another player and hands that player to BulletPositionSend as the new
 * target. The bullet is destroyed when the chains run out or no eligible player is near.
 */
using Assets.Scripts.PlayerRelated;
using UnityEngine;

namespace Assets.Scripts.Weapons.Types.ChainShotPistol
{
    public class ChainProjectile : ProjectileScript
    {
        [SerializeField]
        private BulletPositionSend sender;
        [SerializeField]
        private bool doesChainAttacks = true;
        [SerializeField]
        private int numberOfChains = 3;
        [SerializeField]
        private float searchRadius = 10f;
        [SerializeField]
        private int damageDeductionPerChain = 5;
        [SerializeField]
        private LayerMask chainMask = -1;

        /// <summary>
        /// Holds the last player struck, which the next search excludes even when contactedPlayers
        /// does not list it.
        /// </summary>
        private GameObject previousContactedPlayer = null;

        public delegate void Void();
        /// <summary>
        /// Raised only when a player just hit is at zero health or below.
        /// </summary>
        public event Void OnKillChainTarget;

        public bool DoesChainDamage
        {
            get { return doesChainAttacks; }
            set
            {
                // The setter also forwards the flag to the base through SetChain, so assigning the
                // property alone switches chaining on or off.
                doesChainAttacks = value;
                SetChain(value);
            }
        }

        public int NumberOfChains
        {
            get { return numberOfChains; }
            set { numberOfChains = value; }
        }

        public float SearchRadius
        {
            get { return searchRadius; }
            set { searchRadius = value; }
        }

        public int DamageDeductionPerChain
        {
            get { return damageDeductionPerChain; }
            set { damageDeductionPerChain = value; }
        }

        protected override void CheckOnChainTargets(GameObject playerHit, GameObject bullet)
        {
            // Each hop costs damage. With Damage 20 and a deduction of 5, the next hop carries 15,
            // then 10.
            Damage -= damageDeductionPerChain;

            if (playerHit != null)
            {
                previousContactedPlayer = playerHit;

                if (OnKillChainTarget != null)
                {
                    if(playerHit.GetComponent<PlayerHealthManager>().GetCurrentHealth() <= 0)
                        OnKillChainTarget();
                }
            }

            // With the default of 3 chains, the third call reaches zero and destroys the bullet
            // instead of searching again.
            numberOfChains--;

            if (numberOfChains == 0)
            {
                Destroy(bullet);
                return;
            }
            
            Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, searchRadius, chainMask);

            int cdx = 0;
            GameObject nextTarget = null;

            while (cdx < colliders.Length)
            {
                // Colliders are mapped to their root object, so a player's child collider counts
                // as that player.
                GameObject nextPotentialTarget = colliders[cdx].transform.root.gameObject;
                if (nextPotentialTarget.tag != "Player")
                {
                    cdx++;
                    continue;
                }

                // Takes the first qualifying player in the order OverlapCircleAll returns them,
                // not the nearest one.
                if (!(contactedPlayers.Contains(nextPotentialTarget)) && previousContactedPlayer != nextPotentialTarget)
                {
                    nextTarget = nextPotentialTarget;
                    break;
                }
                else
                {
                    cdx++;
                    continue;
                }
            }

            if (nextTarget != null)
            {
                sender.SetTarget(nextTarget);
            }

            // No eligible player within searchRadius ends the chain.
            if (nextTarget == null)
            {
                Destroy(bullet);
            }
        }
    }

}
