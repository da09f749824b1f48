/*
 * Charges a shot while fire is held. Each Fire call adds frame time, capped at HeatUpRate, and
 * sets bulletDamage from damageCurve, and FireEnd launches the projectile and resets the charge.
 */
using UnityEngine;

namespace Assets.Scripts.Weapons.Types.Charge
{
    public class ChargeWeapon : ProjectileWeapon
    {
        [SerializeField]
        private int maxDamage;
        [SerializeField]
        private AnimationCurve damageCurve;

        //The damage is proportional to how long the user holds down the fire button
        [SerializeField]
        private float curTime;

        public override void Fire(Vector2 velocity)
        {
            curTime += Time.deltaTime;
            if (curTime > HeatUpRate)
                curTime = HeatUpRate;
            
            // With maxDamage 40 and a curve value of 0.5 at half charge, this gives 20. The Min
            // caps curve values above 1.
            bulletDamage = Mathf.Min((int)(maxDamage * damageCurve.Evaluate(curTime / HeatUpRate)), maxDamage);
            
        }

        public override void FireEnd(Vector2 velocity)
        {
            base.Fire(velocity);
            curTime = 0;
        }
    }

}
