/*
 * Splits a projectile into several smaller network-spawned shells when the base projectile calls
 * CreateChildClusters. Each shell starts at this projectile's position and takes the shooter as
 * its owner and damage source. Each one also ignores the hit and shooting players, then flies in a
 * random direction at a random speed for a random lifetime. The weapon sets the shell prefab and
 * count through the public properties before firing.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons.Types.ClusterBomb
{
    public class ClusterProjectile : ProjectileScript
    {
        [SerializeField]
        private GameObject clusterBabyShell;
        [SerializeField]
        private float clusterShellLaunchForce = 5f;
        [SerializeField]
        private int numberOfChildClusters = 7;
        [SerializeField]
        private bool spawnsClusters = true;
        [SerializeField]
        float minChildLife = 0.25f;
        [SerializeField]
        float maxChildLife = 0.75f;
        [SerializeField]
        float childKnockBack = 1f;
        [SerializeField]
        float minChildLaunchForce = 9f;
        [SerializeField]
        float maxChildLaunchForce = 12f;

        public GameObject ClusterBabyShell
        {
            get { return clusterBabyShell; }
            set { clusterBabyShell = value; }
        }

        public int NumberOfChildClusters
        {
            get { return numberOfChildClusters; }
            set { numberOfChildClusters = value; }
        }

        public bool SpawnsClusters
        {
            get { return spawnsClusters; }
            set { spawnsClusters = value; }
        }

        public float ClusterShellLaunchForce
        {
            get { return clusterShellLaunchForce; }
            set { clusterShellLaunchForce = value; }
        }

        /// <summary>
        /// Runs once per burst; a numberOfChildClusters of zero or less spawns nothing.
        /// </summary>
        protected override void CreateChildClusters(GameObject hitPlayer, GameObject shootingPlayer)
        { 
            // Each pass builds, configures and spawns one shell.
            for(int i = 0; i < numberOfChildClusters; i++)
            {
                //Create the clusters baby
                GameObject babyShell = Instantiate(clusterBabyShell); 
                babyShell.transform.position = transform.position;
                babyShell.transform.rotation = transform.rotation;

                //Apply player rules
                ProjectileScript proj = babyShell.GetComponent<ProjectileScript>();
                // Keeps the shells from striking the player who was just hit or the shooter.
                proj.SetPlayersNotToCollideWith(hitPlayer, shootingPlayer);
                // The owner, knockback and source name decide who is credited for the shell's
                // damage and how hard it pushes.
                proj.AssociatedPlayer = shootingPlayer;
                proj.AppliedKnockBack = childKnockBack;
                proj.DamageSourceName = DamageSourceName;


                // Random Rotation
                int random = Random.Range(0, 360);
                // Random.Range on ints excludes its maximum, so the angle runs from 0 to 359
                // degrees. The shell's up vector, used for its velocity below, follows this
                // rotation.
                babyShell.transform.eulerAngles = new Vector3(0, 0, random);

                //Randomly change the speed
                float launchSpeed = Random.Range(minChildLaunchForce, maxChildLaunchForce);
                //apply the propulsive speed
                Vector2 propVelocity = babyShell.transform.up * launchSpeed;
                //Apply it to the networked bullet sender
                BulletPositionSend send = babyShell.GetComponent<BulletPositionSend>();
                // The speed falls between minChildLaunchForce and maxChildLaunchForce, 9 to 12 by
                // default, along the shell's rotated up direction.
                send.Velocity = propVelocity;

                //Randomly Change its time
                float randomTime = Random.Range(minChildLife, maxChildLife);
                //Destroy in that time
                Destroy(babyShell, randomTime);

                // Spawn makes the shell appear on connected clients. The Destroy call above has
                // already scheduled its removal after 0.25 to 0.75 seconds by default.
                NetworkServer.Spawn(babyShell);
            }

        }
    }

}
