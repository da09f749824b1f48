/*
 * Sets up a projectile weapon whose shots can freeze. At Start it copies its inspector settings
 * for whether to freeze and for how long onto the FreezeProjectile component of the inherited
 * projectile, then fires through the base weapon.
 */
using UnityEngine;

namespace Assets.Scripts.Weapons.Types.FreezeRay
{
    public class FreezeWeapon : ProjectileWeapon
    {
        [SerializeField]
        private bool applyFreeze = true;
        [SerializeField]
        private float freezeDuration = 3f;

        public bool ApplyFreeze
        {
            get { return applyFreeze; }
        }

        public float FreezeDuration
        {
            get { return freezeDuration; }
        }

        private void Start()
        {
            // The values are copied only once, at Start, so later edits to applyFreeze or
            // freezeDuration never reach the projectile.
            var freezeProjectile = projectile.gameObject.GetComponent<FreezeProjectile>();
            freezeProjectile.ApllyFreeze = ApplyFreeze;
            freezeProjectile.FreezeDuration = FreezeDuration;
        }

        public override void Fire(Vector2 velocity)
        {
            base.Fire(velocity);
        }
    }
}
