using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons.Types.Needler
{
    /// <summary>
    /// Implements custom procedures for when the needler weapon is used.
    /// </summary>
    public class NeedlerWeapon : ProjectileWeapon
    {
        [SerializeField]
        private bool isAdditive = true;

        public bool IsAdditive
        {
            get
            {
                return this.isAdditive;
            }
        }

        // Use this for initialization
        private void Start()
        {
            NeedleProjectile needle = this.projectile.gameObject.GetComponent<NeedleProjectile>();
            needle.IsNeedle = this.IsAdditive;
        }

        /// <summary>
        /// Handles the firing procedure for needles.
        /// </summary>
        public override void Fire(Vector2 velocity) 
        {
            base.Fire(velocity);
        }    
    }
}
