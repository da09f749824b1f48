/*
 * Fires cluster projectiles. Before each shot it writes the baby shell prefab and count onto the
 * projectile's ClusterProjectile and turns clustering on, then leaves the launch to the base
 * weapon.
 */
using UnityEngine;

namespace Assets.Scripts.Weapons.Types.ClusterBomb
{
    public class ClusterWeapon : ProjectileWeapon
    {
        [SerializeField]
        private GameObject babyCluster;
        [SerializeField]
        private int numberOfBabyClusters;

        public GameObject BabyCluster
        {
            get { return babyCluster; }
            set { babyCluster = value; }
        }

        public int NumberOfBabyClusters
        {
            get { return numberOfBabyClusters; }
            set { numberOfBabyClusters = value; }
        }

        public override void Fire(Vector2 velocity)
        {

            // These settings go onto the projectile object, so the values are in place when
            // base.Fire runs.
            ClusterProjectile cloProj = projectile.gameObject.GetComponent<ClusterProjectile>();
            cloProj.SpawnsClusters = true;
            cloProj.ClusterBabyShell = BabyCluster;
            cloProj.NumberOfChildClusters = NumberOfBabyClusters;

            ProjectileScript projScr = projectile.gameObject.GetComponent<ProjectileScript>();
            projScr.SetCluster(true);

            base.Fire(velocity);

        }
    }

}
