/*
 * A projectile that also poisons each player it hits while poisonEffect is on, passing the
 * shooter, damage source name, poisonLength and poisonDamagePerSecond to that player's
 * PlayerHealthManager.
 */
using UnityEngine;

using Assets.Scripts.AudioRelated;
using Assets.Scripts.PlayerRelated;

namespace Assets.Scripts.Weapons
{
    public class PoisonProjectile : ProjectileScript
    {
        [SerializeField]
        private bool poisonEffect = true;
        [SerializeField]
        private int poisonLength = 20;
        [SerializeField]
        private int poisonDamagePerSecond = 2;

        public bool PoisonEffect
        {
            get { return poisonEffect; }
        }
        public int PoisonLength
        {
            get { return poisonLength; }
        }
        public int PoisonDamage
        {
            get { return poisonDamagePerSecond; }
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            // Subscribed only on the server, which is where the base class raises OnHitPlayer;
            // base.OnStartServer runs first so the base hit tracking is set up before any hit.
            OnHitPlayer += Poison;
        }

        private void Poison(GameObject player)
        {
            if (poisonEffect)
                player.GetComponent<PlayerHealthManager>().ApplyPoison(AssociatedPlayer, DamageSourceName, poisonLength, poisonDamagePerSecond);
        }
    }
}
