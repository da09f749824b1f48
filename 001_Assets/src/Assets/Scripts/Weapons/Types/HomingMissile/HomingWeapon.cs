/*
 * Launches a homing missile on the server, aimed the way the player's body faces. It gives the
 * HomingMissileProjectile the shooter and search radius, applies the shared projectile setup and
 * lifetime, and spawns it. Only after spawning does it set the values that travel to clients: the
 * launch delay by RPC and the starting angle by SyncVar on HomingMissileReciever.
 */
using Assets.Scripts.PlayerRelated;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons.Types.HomingMissile
{
    public class HomingWeapon : Weapon
    {
        [SerializeField]
        private GameObject prefab;
        [SerializeField]
        private Transform barrel;
        [SerializeField]
        private float lifeTime;
        [SerializeField]
        private float searchRadius = 20f;

        [SerializeField]
        private float timeBeforeSearch = 1f;

        public float SearchRadius
        {
            get { return searchRadius; }
        }

        public float TimeBeforeSearch
        {
            get { return timeBeforeSearch; }
        }

        public override void Fire(Vector2 velocity)
        {
            // Rotation comes from the body transform rather than the barrel, and its Z angle is
            // the heading clients start from.
            Transform playerBody = gameObject.GetComponentInParent<GetPlayerVisualTransform>().GetPlayersBodyTransform();
            float rotationDegree = playerBody.eulerAngles.z;
            Quaternion rotation = playerBody.rotation;

            GameObject newMissle = Instantiate(prefab);

            newMissle.transform.position = barrel.position;
            newMissle.transform.rotation = rotation;
            HomingMissileProjectile projectileScript = newMissle.GetComponent<HomingMissileProjectile>();
            // Lets the missile skip its own shooter when searching for targets.
            projectileScript.AssociatedPlayer = Player;
            projectileScript.SearchRadius = searchRadius;

            ProjectileScript projectile = SetupProjectile(newMissle);
            projectile.SetLifeTime(lifeTime);

            NetworkServer.Spawn(newMissle);
            projectileScript.TimeBeforeSearch = timeBeforeSearch;

            HomingMissileReciever recieverScript = newMissle.gameObject.GetComponent<HomingMissileReciever>();
            recieverScript.Angle = rotationDegree;
        }
    }
}
