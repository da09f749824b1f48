/*
 * Fires one player-steered missile on the server. It creates the prefab at the barrel and hooks it
 * to the firing player's input. It then applies the shared projectile setup and lifetime and
 * spawns the missile on the network. Each weapon keeps only its latest missile alive.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons.Types.GuidedMissile
{
    public class GuidedMissileWeapon : Weapon
    {
        [SerializeField]
        private GameObject prefab;
        [SerializeField]
        private Transform barrel;
        [SerializeField]
        private float lifetime;

        [SerializeField]
        private GameObject lastFired;

        public override void Fire(Vector2 velocity)
        {
            // Firing again destroys the previous missile, and OnDestroy does the same when the
            // weapon goes away.
            if (lastFired != null)
            {
                Destroy(lastFired);
            }

            var go = Instantiate(prefab);
            go.transform.position = barrel.position;
            go.transform.rotation = barrel.rotation;
            GuidedMissileProjectile projectileScript = go.GetComponent<GuidedMissileProjectile>();
            projectileScript.Launch(Player.GetComponent<PlayerRelated.Control.NetworkPlayerInput>());

            ProjectileScript projectile = SetupProjectile(go);
            projectile.SetLifeTime(lifetime);

            NetworkServer.Spawn(go);

            lastFired = go;
        }

        private void OnDestroy()
        {
            if (lastFired != null)
            {
                Destroy(lastFired);
            }
        }
    }
}
