/*
 * Overrides CreateRicochets to burst into a ring of shell projectiles spread evenly around 360
 * degrees from the current position. Each shell is credited to the shooter, told not to collide
 * with the hit player or the shooter, and launched outward at ricochetShellLaunchForce. It is then
 * destroyed after this projectile's lifetime and spawned on the server. Properties let a weapon
 * configure these settings before firing.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons.Types.RiochetWeapon
{
    public class RicochetProjectile : ProjectileScript
    {
        [SerializeField]
        private GameObject ricochetShell;
        [SerializeField]
        private float ricochetShellLaunchForce = 10.0f;
        [SerializeField]
        private bool spawnsRicochets = true;
        [SerializeField]
        private int numberOfRiochets = 10;

        public GameObject RicochetShell
        {
            get
            {
                return ricochetShell;
            }
            set
            {
                this.ricochetShell = value;
            }
        }

        public int NumberOfRicochets
        {
            get
            {
                return this.numberOfRiochets;
            }
            set
            {
                this.numberOfRiochets = value;
            }
        }

        public bool SpawnsRicochets
        {
            get
            {
                return this.spawnsRicochets;
            }
            set
            {
                this.spawnsRicochets = value;
                // Setting the flag also passes it to SetRicochet on the base projectile, keeping
                // the two in step.
                SetRicochet(value);
            }
        }

        public float RicochetShellLaunchForce
        {
            get
            {
                return this.ricochetShellLaunchForce;
            }
            set
            {
                this.ricochetShellLaunchForce = value;
            }
        }
    

        protected override void CreateRicochets(GameObject hitPlayer, GameObject shootingPlayer)
        {
            // For example, 10 shells give 36 degree steps with headings 0, 36 and so on up to 324.
            // A count of 0 gives an infinite float step, but the loop then runs no times.
            float increments = 360.0f / numberOfRiochets;
            float currentOffset = 0.0f;
            for (int i = 0; i < numberOfRiochets; i++)
            {          
                GameObject go = Instantiate(ricochetShell);
                go.transform.position = this.transform.position;
                go.transform.rotation = this.transform.rotation;
                ProjectileScript script = go.GetComponent<ProjectileScript>();
                script.SetPlayersNotToCollideWith(hitPlayer, shootingPlayer);
                script.AssociatedPlayer = shootingPlayer;
                script.DamageSourceName = DamageSourceName;

                // Rotating about z sets each shell's heading. transform.up is a unit vector along
                // it, so the launch velocity has length ricochetShellLaunchForce.
                go.transform.eulerAngles = new Vector3(0, 0, currentOffset);
                currentOffset = currentOffset + increments;

                Vector2 vec = go.transform.up * ricochetShellLaunchForce;

                BulletPositionSend send = go.GetComponent<BulletPositionSend>();
                send.Velocity = vec;
                // Each shell is timed to be destroyed after this projectile's lifeTime, then
                // spawned to clients.
                Destroy(go, this.lifeTime);
                NetworkServer.Spawn(go);
            }
        }
    }
}
