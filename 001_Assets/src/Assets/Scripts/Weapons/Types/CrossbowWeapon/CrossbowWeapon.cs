/*
 * Charges a crossbow shot while fire is held. Each Fire call adds frame time up to HeatUpRate and
 * sets bulletDamage and bulletForce from their curves. FireEnd raises both values to their
 * minimums and turns the projectile's freeze on only when damage reached maxDamage. It then
 * launches the shot and resets the charge.
 */
using UnityEngine;

namespace Assets.Scripts.Weapons.Types.CrossbowWeapon
{
    public class CrossbowWeapon : ProjectileWeapon
    {

        [SerializeField]
        private int maxDamage;
        [SerializeField]
        private AnimationCurve damageCurve;
        [SerializeField]
        private AnimationCurve forceCurve;
        [SerializeField]
        private int maxForce;
        [SerializeField]
        private float curTime;

        /// <summary>
        /// Cached in Start; FireEnd skips the freeze toggle if it is null.
        /// </summary>
        CrossbowProjectile projectileRef;

        [SerializeField]
        bool applyFreeze = true;
        [SerializeField]
        float freezeDuration = 1.5f;
        [SerializeField]
        private int minDamage = 5;
        [SerializeField]
        private int minForce = 12;


        public bool ApplyFreeze
        {
            get { return applyFreeze; }
        }

        public float FreezeDuration
        {
            get { return freezeDuration; }
        }

        // Use this for initialization
        private void Start()
        {
            curTime = 0;
            // Start passes the freeze duration to the projectile and leaves freeze off until a
            // full-damage shot.
            projectileRef = projectile.gameObject.GetComponent<CrossbowProjectile>();
            projectileRef.ApllyFreeze = false;
            projectileRef.FreezeDuration = FreezeDuration;
        }

        public override void Fire(Vector2 velocity)
        {
            curTime += Time.deltaTime;
            if (curTime > HeatUpRate)
                curTime = HeatUpRate;
            
            bulletDamage = Mathf.Min((int)(maxDamage * damageCurve.Evaluate(curTime / HeatUpRate)), maxDamage);
            // With HeatUpRate 2 and 1 second held, both curves are sampled at 0.5. A force curve
            // value of 0.5 with maxForce 30 gives 15.
            bulletForce = Mathf.Min((int)(maxForce * forceCurve.Evaluate(curTime / HeatUpRate)), maxForce);
        }

        public override void FireEnd(Vector2 velocity)
        {
            // The minimums lift a quick tap, so a very short hold still fires with at least 5
            // damage and 12 force by default.
            if (bulletDamage < minDamage)
                bulletDamage = minDamage;
            if (bulletForce < minForce)
                bulletForce = minForce;

            if (projectileRef != null) 
            {
                // Only a shot whose damage reached the maxDamage cap freezes. Any lower shot
                // clears the flag, so an earlier freezing shot does not carry over.
                if (applyFreeze && bulletDamage == maxDamage) 
                {
                    projectileRef.ApllyFreeze = true;
                }
                else
                {
                    projectileRef.ApllyFreeze = false;
                }
            }

            base.Fire(velocity);
            // Reset after firing so the next charge starts from zero.
            curTime = 0;
        }
    }

}
