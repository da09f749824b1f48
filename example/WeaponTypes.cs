// Every weapon type in the prefabs and scenes: each weapon prefab holds its type's scripts,
// is a rank after the first three, and its projectiles are spawnable.
using System.Linq;
using Assets.Scripts.AudioRelated;
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.PlayerRelated.Control;
using Assets.Scripts.Weapons;
using Assets.Scripts.Weapons.Charge;
using Assets.Scripts.Weapons.Types;
using Assets.Scripts.Weapons.Types.Boomerrang;
using Assets.Scripts.Weapons.Types.ChainShotPistol;
using Assets.Scripts.Weapons.Types.Charge;
using Assets.Scripts.Weapons.Types.ClusterBomb;
using Assets.Scripts.Weapons.Types.CrossbowWeapon;
using Assets.Scripts.Weapons.Types.Flail;
using Assets.Scripts.Weapons.Types.Flamethrower;
using Assets.Scripts.Weapons.Types.FreezeRay;
using Assets.Scripts.Weapons.Types.GuidedMissile;
using Assets.Scripts.Weapons.Types.HomingMissile;
using Assets.Scripts.Weapons.Types.Mine;
using Assets.Scripts.Weapons.Types.Needler;
using Assets.Scripts.Weapons.Types.Pulse;
using Assets.Scripts.Weapons.Types.RiochetWeapon;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Host;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Each weapon built here is appended to assets.Weapons, and each projectile or self-moving
    /// object is appended to assets.Spawnables. All settings go through Engine.Set by field name.
    /// </summary>
    public static class WeaponTypes
    {
        /// <summary>
        /// This mask has only the player layer's bit set; with PlayerLayer 8 it would be 1 &lt;&lt;
        /// 8 = 256. Most hit tests below use it, but Spike uses every layer.
        /// </summary>
        private static readonly LayerMask Players = 1 << Firing.PlayerLayer;

        /// <summary>Called after Firing.Weapons, before the player is built (assets.Weapons are the player's ranks).</summary>
        public static void Prefabs(Prefabs assets)
        {
            // Gun fixes heatUpRate at 0.1 and knockback at 2 unless one is passed. So the Chain
            // Gun fires every 0.5, with force 25, damage 10 and lifetime 1.2.
            var chain = Gun<ChainWeapon>(assets, "Chain Gun", 0.5f, Projectile<ChainProjectile>(assets, "ChainBullet", 0.3f), 25f, 10, 1.2f);
            // This overrides the true that Weapon sets on every weapon, as the Needler and
            // Boomerang also do.
            Engine.Set(chain, "destroyOnContact", false);
            Engine.Set(chain, "numberOfChains", 2);
            Engine.Set(chain, "damageDeductionPerChain", 2);
            // The projectile was built inline in the Gun call, so it is read back from the gun's
            // projectile field to reach its ChainProjectile.
            var chainBullet = ((GameObject)Engine.Get(chain, "projectile")).GetComponent<ChainProjectile>();
            // Its sender is the BulletPositionSend that Projectile added to the same object.
            Engine.Set(chainBullet, "sender", chainBullet.GetComponent<BulletPositionSend>());
            Engine.Set(chainBullet, "chainMask", Players);

            // The charge shot is a plain ProjectileScript with a ChargeProjectile added beside it.
            // The gun's own bullet damage is 0, and Charging gives it a maximum of 40.
            var chargeShot = Projectile<ProjectileScript>(assets, "ChargeShot", 0.5f);
            chargeShot.gameObject.AddComponent<ChargeProjectile>();
            var charge = Gun<ChargeWeapon>(assets, "Charge Cannon", 0.5f, chargeShot, 25f, 0, 1.2f);
            // Charging runs after Gun, so its heatUpRate of 0.5 replaces Gun's 0.1.
            Charging(charge, 40, 0.5f);

            // The cluster children are built first, with damage 5 and area damage on against the
            // player mask; each cluster shell is given 8 of them.
            var child = Projectile<ClusterProjectileChild>(assets, "ClusterChild", 0.3f);
            Engine.Set(child, "damage", 5);
            Engine.Set(child, "shouldCalculateAOEExplosion", true);
            Engine.Set(child, "explposionMask", Players);
            // BabyCluster and NumberOfBabyClusters are public members and are set directly, not by
            // name.
            var cluster = Gun<ClusterWeapon>(assets, "Cluster Bomb", 1f, Projectile<ClusterProjectile>(assets, "ClusterShell", 0.5f), 15f, 15, 1.5f);
            cluster.BabyCluster = child.gameObject;
            cluster.NumberOfBabyClusters = 8;

            // The Crossbow charges to 30 damage over 0.5. Its forceCurve is a straight line from 0
            // at 0 to 1 at 1, and maxForce is 40.
            var crossbow = Gun<CrossbowWeapon>(assets, "Crossbow", 0.5f, Projectile<CrossbowProjectile>(assets, "Bolt", 0.25f), 12f, 5, 1f);
            Charging(crossbow, 30, 0.5f);
            Engine.Set(crossbow, "forceCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            Engine.Set(crossbow, "maxForce", 40);

            // Only freezeDuration is added to the Gun defaults.
            Engine.Set(Gun<FreezeWeapon>(assets, "Freeze Ray", 0.5f, Projectile<FreezeProjectile>(assets, "FreezeShot", 0.3f), 20f, 5, 1f), "freezeDuration", 1f);

            // The Needler fires every 0.1, and the heatUpRate of 0.05 set below replaces Gun's
            // 0.1.
            var needler = Gun<NeedlerWeapon>(assets, "Needler", 0.1f, Projectile<NeedleProjectile>(assets, "Needle", 0.2f), 30f, 2, 1.5f);
            Engine.Set(needler, "destroyOnContact", false);
            Engine.Set(needler, "heatUpRate", 0.05f);

            // The ricochet's children are plain ProjectileScripts dealing 5 damage, while the
            // gun's own bullet deals 10; 8 children are set.
            var shell = Projectile<ProjectileScript>(assets, "RicochetShell", 0.25f);
            Engine.Set(shell, "damage", 5);
            var ricochet = Gun<RicochetWeapon>(assets, "Ricochet", 0.5f, Projectile<RicochetProjectile>(assets, "RicochetBullet", 0.3f), 25f, 10, 1f);
            ricochet.RicochetProjectile = shell.gameObject;
            ricochet.NumberOfChildProjectiles = 8;

            var poison = Projectile<PoisonProjectile>(assets, "PoisonShot", 0.3f);
            Engine.Set(poison, "poisonLength", 3);
            Engine.Set(poison, "poisonDamagePerSecond", 10);
            // This is a generic ProjectileWeapon, so only its PoisonProjectile, with length 3 and
            // 10 per second, sets it apart.
            Gun<ProjectileWeapon>(assets, "Poison Gun", 0.5f, poison, 20f, 5, 1f);

            // These builders append in call order. The full rank order is the eight guns above,
            // then Boomerang, Pulse, Flail, Flamethrower, Homing Launcher, Guided Missile, Mine
            // Layer and last Spike: sixteen weapons in all.
            Boomerang(assets);
            Pulse(assets);
            Flail(assets);
            Flamethrower(assets);
            Launchers(assets);

            // Spike has no projectile; its fire interval is 0.5, heat up rate 0.1 and knockback
            // 0.5.
            var spike = Weapon<Spike>(assets, "Spike", 0.5f, 0.1f, 0.5f);
            Engine.Set(spike, "force", 20f);
            Engine.Set(spike, "pokeDistance", 2f);
            Engine.Set(spike, "damage", 0.5f);
            // ~0 sets every bit, so the spike's layerMask covers all layers, not just Players.
            Engine.Set(spike, "layerMask", (LayerMask)~0);
            Engine.Set(spike, "timeBetweenStrikes", 0.5f);
        }

        /// <summary>The player's freeze and needle handlers; its poison bar starts empty.</summary>
        public static void Player(Prefabs assets, GameObject player)
        {
            // The freeze handler is given the player's PlayerStats, and the needle handler is
            // given the health manager and movement.
            Engine.Set(player.AddComponent<PlayerFreezeHandler>(), "stats", player.GetComponent<PlayerStats>());
            var needles = player.AddComponent<PlayerNeedleHandler>();
            Engine.Set(needles, "healthManager", player.GetComponent<PlayerHealthManager>());
            Engine.Set(needles, "movementRef", player.GetComponent<PlayerMovement>());
            Engine.Set(needles, "timeBeforeNeedleDeduction", 1f);
            // WeaponTypesDisplay multiplies this x scale by 100, so 0 reads as 0%. transform.Find
            // needs a HealthBars child that holds poisonBar.
            player.transform.Find("HealthBars/poisonBar").localScale = new Vector3(0f, 1f, 1f);
        }

        public static void ClientGame(Settings settings, Transform hud)
        {
            hud.gameObject.AddComponent<WeaponTypesDisplay>().Label = Ui.Label(hud, "Weapons", "");
        }

        /// <summary>
        /// The boomerang and its receiver are given equal move speed 16, rotate speed 10 and return
        /// time 0.4.
        /// </summary>
        private static void Boomerang(Prefabs assets)
        {
            var prefab = Networked(assets, "Boomerang");
            var boomerang = prefab.AddComponent<Boomerrang>();
            var reciever = prefab.AddComponent<BoomerrangReciever>();
            foreach (var script in new MonoBehaviour[] { boomerang, reciever })
            {
                Engine.Set(script, "moveSpeed", 16f);
                Engine.Set(script, "rotateSpeed", 10f);
                Engine.Set(script, "timeBeforeReturn", 0.4f);
            }
            Engine.Set(boomerang, "collectionDistance", 1f);
            Engine.Set(boomerang, "reciever", reciever);
            // Hits adds a ProjectileScript of radius 0.4 to the boomerang object, and its damage
            // is set to 10.
            Engine.Set(Hits(prefab, 0.4f), "damage", 10);
            // Fire interval is 1.5 and heat up 0.2, with the default knockback of 2.
            var weapon = Weapon<BoomerrangWeapon>(assets, "Boomerang", 1.5f, 0.2f);
            Engine.Set(weapon, "destroyOnContact", false);
            Engine.Set(weapon, "boomerPrefab", prefab);
            Engine.Set(weapon, "launchPoint", Child(weapon, "LaunchPoint", Vector3.up));
        }

        private static void Pulse(Prefabs assets)
        {
            var prefab = Networked(assets, "Pulse");
            var pulse = prefab.AddComponent<Pulse>();
            var ring = Child(pulse, "Ring", Vector3.zero).gameObject.AddComponent<SpriteRenderer>();
            // The ring's sprite comes from a new 100×100 texture with its pivot at the centre,
            // (0.5, 0.5).
            ring.sprite = Sprite.Create(new Texture2D(100, 100), new Rect(0f, 0f, 100f, 100f), new Vector2(0.5f, 0.5f));
            Engine.Set(pulse, "spriteObj", ring.gameObject);
            // Each curve is a straight line between two keys: damageFalloff goes from 1 to 0.5
            // over 0 to 1, pulseSize from 0 to 1 over 0 to 0.5, and alphaFade from 1 to 0 over 0
            // to 0.5.
            Engine.Set(pulse, "damageFalloff", AnimationCurve.Linear(0f, 1f, 1f, 0.5f));
            Engine.Set(pulse, "pulseSize", AnimationCurve.Linear(0f, 0f, 0.5f, 1f));
            Engine.Set(pulse, "alphaFade", AnimationCurve.Linear(0f, 1f, 0.5f, 0f));
            Engine.Set(pulse, "range", 6f);
            Engine.Set(pulse, "mask", Players);
            Engine.Set(pulse, "playerTag", "Player");
            Engine.Set(pulse, "damage", 20);
            // The Pulse passes a knockback of 10, the largest in this class.
            Engine.Set(Weapon<PulseWeapon>(assets, "Pulse", 1f, 0.2f, 10f), "pulsePrefab", prefab);
        }

        private static void Flail(Prefabs assets)
        {
            var prefab = Networked(assets, "FlailBall");
            var ball = prefab.AddComponent<FlailBall>();
            Engine.Set(ball, "damping", 0.5f);
            Engine.Set(ball, "pull", 20f);
            Engine.Set(ball, "hitRadius", 0.6f);
            Engine.Set(ball, "hitLayerMask", Players);
            Engine.Set(ball, "timeBetweenHits", 0.5f);
            Engine.Set(ball, "fallbackUpdateInterval", 0.1f);
            Engine.Set(ball, "line", prefab.AddComponent<LineRenderer>());
            // The Flail's heatUpRate is 0 and its knockback 0.5; its spawnOffset is (3, 0, 0).
            var flail = Weapon<Flail>(assets, "Flail", 1f, 0f, 0.5f);
            Engine.Set(flail, "ballPrefab", prefab);
            Engine.Set(flail, "damagePerSpeed", 2f);
            Engine.Set(flail, "spawnOffset", new Vector3(3f, 0f, 0f));
        }

        /// <summary>Burns the players in the box from PointA to PointB while held; the flame's particles play meanwhile.</summary>
        private static void Flamethrower(Prefabs assets)
        {
            // The Flamethrower fires every 0.1, with heat up 0.03.
            var weapon = Weapon<FlameThrowerWeapon>(assets, "Flamethrower", 0.1f, 0.03f);
            var flame = Child(weapon, "Flame", Vector3.zero).gameObject.AddComponent<Flame>();
            // PointA at (-1, 1) and PointB at (1, 5) are both local to the flame, which sits at
            // the weapon's origin, so they span a box 2 wide reaching from 1 to 5 above it.
            Engine.Set(flame, "collisionPointA", Child(flame, "PointA", new Vector3(-1f, 1f, 0f)));
            Engine.Set(flame, "collisionPointB", Child(flame, "PointB", new Vector3(1f, 5f, 0f)));
            Engine.Set(flame, "flameMask", Players);
            Engine.Set(flame, "flameDamage", 10);
            Engine.Set(flame, "shouldCauseEmmisions", true);
            // damageCurve runs from 1 at 0 down to 0.2 at 1.
            Engine.Set(flame, "damageCurve", AnimationCurve.Linear(0f, 1f, 1f, 0.2f));
            Engine.Set(weapon, "flame", flame);
            var particles = flame.gameObject.AddComponent<ParticleSystem>();
            // Play on awake is set through the serialized name m_PlayOnAwake, so the particles
            // stay still until the weapon fires.
            Engine.Set(particles, "m_PlayOnAwake", false);
            // This is the WeaponEffects that Weapon added: its onFire starts the particles and its
            // onRelease stops them.
            var effects = weapon.GetComponent<WeaponEffects>();
            ((UnityEvent)Engine.Get(effects, "onFire")).AddListener(particles.Play);
            ((UnityEvent)Engine.Get(effects, "onRelease")).AddListener(particles.Stop);
        }

        /// <summary>The homing and guided missiles and the mines: networked objects that move themselves and hit through their ProjectileScript.</summary>
        private static void Launchers(Prefabs assets)
        {
            var homing = Networked(assets, "HomingMissile");
            var seeker = homing.AddComponent<HomingMissileProjectile>();
            var reciever = homing.AddComponent<HomingMissileReciever>();
            // The homing seeker and its receiver share speed 12, speed 8 before the search and
            // rotate speed 5.
            foreach (var script in new MonoBehaviour[] { seeker, reciever })
            {
                Engine.Set(script, "moveSpeed", 12f);
                Engine.Set(script, "moveSpeedBeforeSearch", 8f);
                Engine.Set(script, "rotateSpeed", 5f);
            }
            Engine.Set(seeker, "reciever", reciever);
            Engine.Set(seeker, "updatePhysicsInterval", 0.1f);
            // chainMask is a public field and is set directly to Players.
            seeker.chainMask = Players;
            // The homing missile hits with radius 0.4 and damage 20.
            Engine.Set(Hits(homing, 0.4f), "damage", 20);
            var launcher = Weapon<HomingWeapon>(assets, "Homing Launcher", 1f, 0.2f);
            Engine.Set(launcher, "prefab", homing);
            Engine.Set(launcher, "barrel", Child(launcher, "Barrel", Vector3.up));
            Engine.Set(launcher, "lifeTime", 3f);
            // The launcher's barrel is 1 unit up, with lifeTime 3 and timeBeforeSearch 0.2.
            Engine.Set(launcher, "timeBeforeSearch", 0.2f);

            var guided = Networked(assets, "GuidedMissile");
            // The guided missile's receiver gets no settings here; only the projectile gets speed
            // 10, rotate speed 8 and update interval 0.1.
            guided.AddComponent<GuidedMissileReceive>();
            var steered = guided.AddComponent<GuidedMissileProjectile>();
            Engine.Set(steered, "moveSpeed", 10f);
            Engine.Set(steered, "rotateSpeed", 8f);
            Engine.Set(steered, "updateInterval", 0.1f);
            Engine.Set(Hits(guided, 0.4f), "damage", 20);
            var guidance = Weapon<GuidedMissileWeapon>(assets, "Guided Missile", 1f, 0.2f);
            Engine.Set(guidance, "prefab", guided);
            Engine.Set(guidance, "barrel", Child(guidance, "Barrel", Vector3.up));
            Engine.Set(guidance, "lifetime", 3f);

            var mine = Networked(assets, "Mine");
            var seeking = mine.AddComponent<Mine>();
            // The receiver is added inline, so GetComponent fetches it back to set its move speed
            // of 3.
            Engine.Set(seeking, "reciever", mine.AddComponent<MineReciever>());
            Engine.Set(mine.GetComponent<MineReciever>(), "moveSpeed", 3f);
            Engine.Set(seeking, "mask", Players);
            // portalMask has only the portal layer's bit set, separate from the player mask.
            Engine.Set(seeking, "portalMask", (LayerMask)(1 << Experience.PortalLayer));
            Engine.Set(Hits(mine, 0.5f), "damage", 25);
            var layer = Weapon<MineWeapon>(assets, "Mine Layer", 1f, 0.2f);
            Engine.Set(layer, "prefab", mine);
            // The mine layer's launch point is 1 unit down, the only launch point below its
            // weapon.
            Engine.Set(layer, "launchPoint", Child(layer, "LaunchPoint", new Vector3(0f, -1f, 0f)));
            Engine.Set(layer, "lifeTime", 5f);
            Engine.Set(layer, "searchRadius", 6f);
        }

        /// <summary>A weapon prefab appended to the ranks, its effects and sound played on fire.</summary>
        private static T Weapon<T>(Prefabs assets, string name, float fireInterval, float heatUpRate, float knockback = 2f) where T : Weapon
        {
            // Engine.Prefab takes this builder. Every weapon gets heat drain 0.5 and
            // destroyOnContact true, and its WeaponEffects onFire calls PlaySoundOnFire.OnFire.
            var weapon = Engine.Prefab(() =>
            {
                var go = new GameObject(name);
                var script = go.AddComponent<T>();
                Engine.Set(script, "weaponName", name);
                Engine.Set(script, "fireInterval", fireInterval);
                Engine.Set(script, "heatUpRate", heatUpRate);
                Engine.Set(script, "heatDrainRate", 0.5f);
                Engine.Set(script, "knockBackApplier", knockback);
                Engine.Set(script, "destroyOnContact", true);
                ((UnityEvent)Engine.Get(go.AddComponent<WeaponEffects>(), "onFire")).AddListener(go.AddComponent<PlaySoundOnFire>().OnFire);
                return go;
            });
            // Appending here is what makes each weapon a rank, in the order of the calls.
            assets.Weapons.Add(weapon);
            // Returns the component on the prefab itself, so the callers' later Engine.Set calls
            // change the prefab.
            return weapon.GetComponent<T>();
        }

        /// <summary>A ProjectileWeapon of type T firing the projectile from a barrel ahead.</summary>
        public static T Gun<T>(Prefabs assets, string name, float fireInterval, ProjectileScript projectile, float force, int damage, float lifetime, float knockback = 2f) where T : ProjectileWeapon
        {
            // Every gun starts with heat up 0.1; Charging and the Needler overwrite it.
            var gun = Weapon<T>(assets, name, fireInterval, 0.1f, knockback);
            Engine.Set(gun, "projectile", projectile.gameObject);
            // Each gun has one barrel, 1 unit up, and roundsPerFire is 1.
            Engine.Set(gun, "barrels", new[] { Child(gun, "Barrel", Vector3.up) });
            Engine.Set(gun, "bulletForce", force);
            Engine.Set(gun, "bulletDamage", damage);
            Engine.Set(gun, "bulletLifeTime", lifetime);
            Engine.Set(gun, "roundsPerFire", 1);
            return gun;
        }

        /// <summary>A weapon charged while held, to full damage after chargeTime seconds (its heat up rate), fired on release.</summary>
        private static void Charging(ProjectileWeapon gun, int maxDamage, float chargeTime)
        {
            // Charging stores the charge time in heatUpRate and maps charge to damage with a
            // straight 0-to-1 curve.
            Engine.Set(gun, "isCharge", true);
            Engine.Set(gun, "heatUpRate", chargeTime);
            Engine.Set(gun, "maxDamage", maxDamage);
            Engine.Set(gun, "damageCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
        }

        /// <summary>A projectile that BulletPositionSend moves and its ProjectileScript (of type T) lands.</summary>
        public static T Projectile<T>(Prefabs assets, string name, float radius) where T : ProjectileScript
        {
            // Networked has already added the prefab to Spawnables; BulletPositionSend is added
            // before the ProjectileScript.
            var go = Networked(assets, name);
            go.AddComponent<BulletPositionSend>();
            return Hits<T>(go, radius);
        }

        private static T Hits<T>(GameObject go, float radius) where T : ProjectileScript
        {
            var script = go.AddComponent<T>();
            Engine.Set(script, "radius", radius);
            // Every projectile is active at once and hits only objects on the player mask.
            Engine.Set(script, "timeUntilActive", 0f);
            Engine.Set(script, "mask", Players);
            return script;
        }

        /// <summary>
        /// This non-generic form is used for the boomerang, the missiles and the mine.
        /// </summary>
        private static ProjectileScript Hits(GameObject go, float radius)
        {
            return Hits<ProjectileScript>(go, radius);
        }

        /// <summary>A spawnable prefab with a NetworkIdentity.</summary>
        private static GameObject Networked(Prefabs assets, string name)
        {
            // Each networked prefab carries a NetworkIdentity from creation and is appended to
            // Spawnables.
            var go = Engine.Prefab(() => new GameObject(name, typeof(NetworkIdentity)));
            assets.Spawnables.Add(go);
            return go;
        }

        private static Transform Child(Component parent, string name, Vector3 position)
        {
            // The child is made through Engine.Prefab and then parented under the given
            // component's object, keeping the local position set here. This is how barrels, launch
            // points, the flame and the ring become part of their prefabs.
            var child = Engine.Prefab(() => new GameObject(name)).transform;
            child.SetParent(parent.transform, false);
            child.localPosition = position;
            return child;
        }
    }

    /// <summary>Shows the weapons' objects in the arena and each player's poison, speed and stuck needles, as the screen would.</summary>
    public class WeaponTypesDisplay : MonoBehaviour
    {
        public Text Label;

        private void Update()
        {
            // Counts live objects that have a NetworkIdentity and carry a ProjectileScript, Pulse
            // or FlailBall. The (Clone) suffix is stripped from their names, so three
            // Needle(Clone) objects show as Needle x3.
            var shots = FindObjectsOfType<NetworkIdentity>()
                .Where(i => i.GetComponent<ProjectileScript>() != null || i.GetComponent<Pulse>() != null || i.GetComponent<FlailBall>() != null)
                .GroupBy(i => i.name.Replace("(Clone)", "")).Select(g => g.Key + " x" + g.Count());
            // One entry per player. A poisonBar x scale of 0.25 shows as poison 25%, and needles
            // counts the active NeedleProjectiles among the player's children.
            var players = FindObjectsOfType<PlayerHealthManager>().Select(p => string.Format("{0} poison {1:F0}% speed {2:F0} needles {3}",
                p.GetComponent<PlayerNetworkSetup>().PlayerName, p.transform.Find("HealthBars/poisonBar").localScale.x * 100f,
                p.GetComponent<PlayerStats>().GetSpeed(), p.GetComponentsInChildren<NeedleProjectile>().Length));
            // shots is a deferred query, so Any and Join each run it again; the weapons part is
            // appended only when at least one object is found.
            Label.text = string.Join("; ", players) + (shots.Any() ? " | " + string.Join(", ", shots) : "");
        }
    }
}
