// Firing in the prefabs and scenes: the weapons' projectiles, the player's health and heat.
using System.Linq;
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.Weapons;
using Assets.Scripts.Weapons.Types;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Example
{
    public static class Firing
    {
        /// <summary>The layer of the players' hitboxes, which projectiles look for.</summary>
        public const int PlayerLayer = 8;

        /// <summary>Called with the weapon prefabs built (assets.Weapons), before the player.</summary>
        public static void Weapons(Prefabs assets)
        {
            // projectile name and radius; bullet force, damage, lifetime; knockback, recoil
            Weapon(assets, assets.Weapons[0], "PistolBullet", 0.3f, 25f, 10, 1.2f, 5f, 1f);
            Weapon(assets, assets.Weapons[1], "MachineGunBullet", 0.25f, 30f, 4, 1f, 2f, 0.5f);
            Weapon(assets, assets.Weapons[2], "CannonBall", 0.6f, 15f, 30, 1.5f, 15f, 6f);
        }

        private static void Weapon(Prefabs assets, GameObject weapon, string projectileName, float radius, float force, int damage, float lifetime, float knockback, float recoil)
        {
            var projectile = Engine.Prefab(() =>
            {
                var go = new GameObject(projectileName, typeof(NetworkIdentity), typeof(BulletPositionSend));
                var script = go.AddComponent<ProjectileScript>();
                Engine.Set(script, "radius", radius);
                Engine.Set(script, "timeUntilActive", 0f);
                Engine.Set(script, "mask", (LayerMask)(1 << PlayerLayer));
                return go;
            });
            assets.Spawnables.Add(projectile);
            var barrel = Engine.Prefab(() => new GameObject("Barrel"));
            barrel.transform.SetParent(weapon.transform, false);
            barrel.transform.localPosition = new Vector3(0f, 1f, 0f);
            var gun = weapon.GetComponent<ProjectileWeapon>();
            Engine.Set(gun, "projectile", projectile);
            Engine.Set(gun, "barrels", new[] { barrel.transform });
            Engine.Set(gun, "bulletForce", force);
            Engine.Set(gun, "bulletDamage", damage);
            Engine.Set(gun, "bulletLifeTime", lifetime);
            Engine.Set(gun, "roundsPerFire", 1);
            Engine.Set(gun, "knockBackApplier", knockback);
            Engine.Set(gun, "recoilApplier", recoil);
            Engine.Set(gun, "destroyOnContact", true);
        }

        /// <summary>The player's hitbox, body for the weapons, spawn invulnerability and experience emitter.</summary>
        public static void Player(Prefabs assets, GameObject player)
        {
            var body = player.transform.Find("Body");
            var hitbox = new GameObject("Hitbox") { layer = PlayerLayer };
            hitbox.transform.SetParent(player.transform, false);
            hitbox.AddComponent<CircleCollider2D>().radius = 0.5f;
            Engine.Set(player.AddComponent<GetPlayerVisualTransform>(), "playerBody", body);
            var collision = player.AddComponent<PlayerCollisionDetection>();
            Engine.Set(collision, "spawnInvulnerableTime", 2f);
            var health = player.GetComponent<PlayerHealthManager>();
            Engine.Set(health, "collisionDetection", collision);
            Engine.Set(health, "damageScreenShake", 0.1f);
            Engine.Set(health, "touchTimeoutInterval", 5f);
            var emitter = player.AddComponent<PlayerExperienceEmitter>();
            Engine.Set(emitter, "playersBodyTransform", body);
            Engine.Set(emitter, "expManager", player.GetComponent<PlayerExperienceManager>());
        }

        public static void ClientGame(Settings settings, Transform hud)
        {
            hud.gameObject.AddComponent<HealthDisplay>().Label = Ui.Label(hud, "Health", "");
        }
    }

    /// <summary>Shows each player's health bar and the local gun's heat, as the screen would.</summary>
    public class HealthDisplay : MonoBehaviour
    {
        public Text Label;

        private void Update()
        {
            var reload = GameObject.Find("ReloadBar").GetComponent<Image>();
            Label.text = string.Join("; ", FindObjectsOfType<PlayerHealthManager>().Select(p => string.Format("{0} {1:F0}%",
                p.GetComponent<PlayerNetworkSetup>().PlayerName, p.transform.Find("HealthBars/healthBar").localScale.x * 100f)))
                + string.Format(" | heat {0:F0}% | projectiles {1}", reload.fillAmount * 100f, FindObjectsOfType<BulletPositionSend>().Length);
        }
    }
}
