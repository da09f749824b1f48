/*
 * Makes every shot burst into child shells. Before each fire, it writes the child prefab and count
 * onto the RicochetProjectile component of its projectile object and switches ricochets on. The
 * base ProjectileWeapon then fires as usual.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons.Types.RiochetWeapon
{
    /// <summary>
    /// Ricochet weapon the fires a projectile capable of spawning Ricochet Shells in a ring system.
    /// </summary>
    public class RicochetWeapon : ProjectileWeapon
    {
        [SerializeField]
        private GameObject ricochetPojectile;
        [SerializeField]
        private int numberOfChildProjectiles;

        public GameObject RicochetProjectile
        {
            get
            {
                return ricochetPojectile;
            }
            set
            {
                ricochetPojectile = value;
            }
        }

        public int NumberOfChildProjectiles
        {
            get
            {
                return numberOfChildProjectiles;
            }
            set
            {
                numberOfChildProjectiles = value;
            }
        }

        public override void Fire(Vector2 velocity)
        {
            // These writes change the object that base.Fire instantiates from, so each new
            // instance copies the values.
            RicochetProjectile projectile = this.projectile.gameObject.GetComponent<RicochetProjectile>();
            projectile.SpawnsRicochets = true;
            projectile.RicochetShell = RicochetProjectile;
            projectile.NumberOfRicochets = NumberOfChildProjectiles;
            ProjectileScript projectileScript = this.projectile.gameObject.GetComponent<ProjectileScript>();
            projectileScript.SetRicochet(true);
            base.Fire(velocity);
        }
    }
}
