/*
 * Fires projectiles from one or more barrels. For each barrel it instantiates roundsPerFire copies
 * of the projectile prefab at the barrel position, oriented like the owning player's body. Each
 * copy's velocity is the shooter's velocity plus bulletForce along this weapon's up direction.
 * SetupProjectile configures each copy, and the server then spawns it. Optional spread, a
 * randomised lifetime and one reversed barrel vary the shots.
 */
using Assets.Scripts.PlayerRelated;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons.Types
{
    public class ProjectileWeapon : Weapon
    {
        [SerializeField]
        protected GameObject projectile;
        [SerializeField]
        private Transform[] barrels;
        [SerializeField]
        protected float bulletForce;
        [SerializeField]
        protected int bulletDamage;
        [SerializeField]
        private float bulletLifeTime;
        [SerializeField]
        private bool variableLifetime;
        [SerializeField]
        private bool hasBulletSpread;
        [SerializeField]
        private int roundsPerFire;
        [SerializeField]
        private float spread;
        [SerializeField]
        private bool isBidirectional;
        [SerializeField]
        private int bidirectionalBarrelIndex;

        /// <summary>
        /// Responsible for creating a projectile and firing it.
        /// </summary>
        public override void Fire(Vector2 velocity)
        {

            for (int j = 0; j < this.barrels.Length; j++)
            {
                Vector2 position = this.barrels[j].position;
                // The body transform comes from an ancestor carrying GetPlayerVisualTransform and
                // is looked up again for each barrel.
                Transform bodyTransform = this.gameObject.GetComponentInParent<GetPlayerVisualTransform>().GetPlayersBodyTransform();

                Quaternion orientation = bodyTransform.rotation;

                for (int i = 0; i < this.roundsPerFire; i++)
                {
                    GameObject projectile = Instantiate(this.projectile, position, orientation);

                    Vector2 upVector = this.transform.up;
                    if (this.hasBulletSpread)
                    {
                        // Spread adds independent random offsets to x and y of the up vector,
                        // changing both its direction and its length. With spread 0.1, (0,1) can
                        // become (0.1,0.9).
                        float kickx = Random.Range(-this.spread, this.spread);
                        float kicky = Random.Range(-this.spread, this.spread);
                        upVector = new Vector2(upVector.x + kickx, upVector.y + kicky);
                    }

                    // The shooter's velocity carries over: a shooter moving at (2,0) with
                    // bulletForce 10 and up (0,1) gives (2,10).
                    Vector2 projectileVelocity = velocity + this.bulletForce * upVector;

                    ProjectileScript script = SetupProjectile(projectile);
                    script.Damage = this.bulletDamage;
                    script.DestroyOnContact = this.DestroyOnContact;
                    // With variableLifetime, lifetime is scaled by a random factor from 0.8 to
                    // 1.2, so 2 s becomes between 1.6 and 2.4 s.
                    script.SetLifeTime(this.bulletLifeTime * (this.variableLifetime ? Random.Range(0.8f, 1.2f) : 1));
                    BulletPositionSend send = projectile.GetComponent<BulletPositionSend>();

                    // On a bidirectional weapon, the barrel at bidirectionalBarrelIndex fires
                    // backwards, and the inherited shooter velocity is negated with it.
                    if (this.isBidirectional && j == this.bidirectionalBarrelIndex)
                    {
                        projectileVelocity = projectileVelocity * -1;
                    }

                    // The velocity is stored on BulletPositionSend before the projectile is
                    // spawned.
                    send.Velocity = projectileVelocity;
                    NetworkServer.Spawn(projectile.gameObject);
                }
            }
        }
    }
}
