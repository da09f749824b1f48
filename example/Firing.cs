// Firing in the prefabs and scenes: the weapons' projectiles, the player's health and heat.
using System.Linq;
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.Weapons;
using Assets.Scripts.Weapons.Types;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.UI;

namespace Example
{
    public static class Firing
    {
        /// <summary>The layer of the players' hitboxes, which projectiles look for.</summary>
        public const int PlayerLayer = 8;

        /// <summary>The first weapons of the ranks (assets.Weapons), before the others and the player.</summary>
        public static void Weapons(Prefabs assets)
        {
            // name and fire interval; projectile name and radius; bullet force, damage, lifetime; knockback, recoil
            Weapon(assets, "Pistol", 0.3f, "PistolBullet", 0.3f, 25f, 10, 1.2f, 5f, 1f);
            Weapon(assets, "Machine Gun", 0.1f, "MachineGunBullet", 0.25f, 30f, 4, 1f, 2f, 0.5f);
            Weapon(assets, "Heavy Cannon", 0.6f, "CannonBall", 0.6f, 15f, 30, 1.5f, 15f, 6f);
        }

        private static void Weapon(Prefabs assets, string name, float fireInterval, string projectileName, float radius, float force, int damage, float lifetime, float knockback, float recoil)
        {
            var projectile = WeaponTypes.Projectile<ProjectileScript>(assets, projectileName, radius);
            Engine.Set(WeaponTypes.Gun<ProjectileWeapon>(assets, name, fireInterval, projectile, force, damage, lifetime, knockback), "recoilApplier", recoil);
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
