/*
 * Lets a projectile freeze the player it hits. On server start it subscribes to the base
 * OnHitPlayer event. When applyFreeze is set, it freezes that player for freezeDuration seconds, 3
 * by default.
 */
using Assets.Scripts.PlayerRelated;
using UnityEngine;

namespace Assets.Scripts.Weapons.Types.FreezeRay
{
    public class FreezeProjectile : ProjectileScript
    {
        /// <summary>
        /// Defaults to false, so nothing freezes until the flag is set in the inspector or through
        /// ApllyFreeze.
        /// </summary>
        [SerializeField]
        private bool applyFreeze;
        [SerializeField]
        private float freezeDuration = 3f;

        public bool ApllyFreeze
        {
            get { return applyFreeze; }
            set { applyFreeze = value; }
        }

        public float FreezeDuration
        {
            get { return freezeDuration; }
            set { freezeDuration = value; }
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            OnHitPlayer += Freeze;
        }

        private void Freeze(GameObject player)
        {
            if (applyFreeze)
                player.GetComponent<PlayerFreezeHandler>().Freeze(freezeDuration);
        }
    }

}
