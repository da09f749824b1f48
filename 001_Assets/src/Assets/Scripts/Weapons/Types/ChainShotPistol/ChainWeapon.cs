/*
 * Holds the chain settings for a projectile weapon and, in Start, writes them onto the
 * ChainProjectile on the weapon's projectile object. Bullets fired from it then chain with these
 * values, while firing itself is left to the base weapon.
 */
using UnityEngine;

namespace Assets.Scripts.Weapons.Types.ChainShotPistol
{
    public class ChainWeapon : ProjectileWeapon
    {
        [SerializeField]
        private bool doesChainAttacks = true;
        [SerializeField]
        private int numberOfChains = 3;
        [SerializeField]
        private float searchRadius = 10f;
        [SerializeField]
        private int damageDeductionPerChain = 5;

        public bool DoesChainDamage
        {
            get { return doesChainAttacks; }
        }

        public int NumberOfChains
        {
            get { return numberOfChains; }
        }

        public float SearchRadius
        {
            get { return searchRadius; }
        }

        public int DamageDeductionPerChain
        {
            get { return damageDeductionPerChain; }
        }

        private void Start()
        {
            // GetComponent returns null if the projectile has no ChainProjectile, and the
            // assignments below would then throw.
            ChainProjectile projectile = this.projectile.gameObject.GetComponent<ChainProjectile>();
            projectile.NumberOfChains = NumberOfChains;
            projectile.SearchRadius = SearchRadius;
            projectile.DamageDeductionPerChain = DamageDeductionPerChain;
            projectile.DoesChainDamage = DoesChainDamage;

            // When the first ProjectileScript found is the ChainProjectile, this repeats the
            // SetChain call the DoesChainDamage setter already made.
            ProjectileScript projScr = this.projectile.gameObject.GetComponent<ProjectileScript>();
            projScr.SetChain(DoesChainDamage);
        }

        public override void Fire(Vector2 velocity)
        {
            base.Fire(velocity);
        }
    }
}
