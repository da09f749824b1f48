using System;
using System.Collections;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary> riley, sam and kim in one game for the weapon tests, their spawn invulnerability over. </summary>
    public sealed class WeaponArena : IDisposable
    {
        public readonly Game Game = new Game();
        public readonly World Riley;

        public WeaponArena()
        {
            Riley = Game.Join("riley");
            Game.Join("sam");
            Game.Join("kim");
            foreach (var client in Game.Clients) Hold(client, true);
            foreach (var name in new[] { "riley", "sam", "kim" }) Game.RunUntilVulnerable(name);
        }

        /// <summary>Holds the client's player still whatever its pointer, as the tutorial does, or lets it follow the pointer again.</summary>
        public static void Hold(World client, bool still)
        {
            client.Do("mouse 640 360");
            Game.Component(client, Game.Local(client), "PlayerRelated.Control.PlayerInput").SetFreeze(still);
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    /// <summary> riley gets each weapon type through the ranks and fires it at sam (and kim): each hits as its type promises. Health regenerates 2 a second meanwhile. </summary>
    public class WeaponTests : IClassFixture<WeaponArena>
    {
        private readonly Game game;
        private readonly World riley;
        private readonly dynamic shooter, sam, kim;

        /// <summary>Faces riley right (the way a player standing still turns on its own screen) and stops it in the middle; everyone at full health, sam and kim out of reach, no shot in flight.</summary>
        public WeaponTests(WeaponArena arena)
        {
            game = arena.Game;
            riley = arena.Riley;
            riley.Do("release Mouse0");
            WeaponArena.Hold(riley, true);
            shooter = game.OnServer("riley");
            sam = game.OnServer("sam");
            kim = game.OnServer("kim");
            dynamic turn = Game.Component(game.Server, shooter, "PlayerRelated.Control.PlayerRotation");
            if (World.Field(turn, "currentInput").normalized.x < 0.98f)
            {
                Point(200f, 0f);
                game.RunUntil(() => World.Field(turn, "currentInput").normalized.x >= 0.98f, "riley turned right");
            }
            WeaponArena.Hold(riley, true);
            game.RunUntil(() => shooter.transform.Find("Body").up.x >= 0.98f, "riley facing right");
            foreach (var player in new[] { shooter, sam, kim })
            {
                Game.Component(game.Server, player, "PlayerRelated.Control.PlayerMovement").AddBump((dynamic)Activator.CreateInstance(game.Server.Type("UnityEngine.Vector2")), true);
                Game.Component(game.Server, player, "PlayerRelated.PlayerHealthManager").Heal(100f);
            }
            // In the middle, away from the walls and the portals in the corners (which mines seek first).
            game.Jump(shooter, game.Vector(0f, 0f));
            Place(sam, 0f, 30f);
            Place(kim, -30f);
            dynamic camera = riley.Static("UnityEngine.Camera", "main").transform, body = Game.Local(riley).transform;
            game.RunUntil(() => Math.Abs(camera.position.x - body.position.x) + Math.Abs(camera.position.y - body.position.y) < 0.05f, "riley's camera on riley");
            game.RunUntil(() => Game.Find(game.Server, "Assets.Scripts.Weapons.ProjectileScript").Count(p => !p.disabled) + Game.Find(game.Server, "Assets.Scripts.Weapons.Types.Pulse.Pulse").Length == 0, "arena clear");
        }

        /// <summary>Moves the player ahead of riley (facing +x) and to its right.</summary>
        private void Place(dynamic player, float forward, float right = 0f)
        {
            game.Jump(player, shooter.transform.position + game.Vector(forward, -right));
        }

        /// <summary>Gives riley the weapon of that name: the rank it is, from a rank below the last (the last leads on to a random weapon).</summary>
        private void Arm(string weapon)
        {
            dynamic guns = Game.Component(game.Server, shooter, "Weapons.GunManager");
            var names = ((IEnumerable)guns.Weapons.List).Cast<dynamic>().Select(w => (string)w.name).ToList();
            while (World.Field(guns, "currentWeaponIndex") == names.Count - 1) guns.GenerateRandomGunIndex();
            guns.IncrementGun(names.IndexOf(weapon) + 1);
            game.Run(2);
        }

        /// <summary>Lets riley follow its pointer, put ahead of it and to its right (screen pixels).</summary>
        private void Point(float forward, float right)
        {
            WeaponArena.Hold(riley, false);
            riley.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "mouse {0} {1}", 640f + forward, 360f - right));
        }

        private float Lost(dynamic player)
        {
            return 100f - Game.Component(game.Server, player, "PlayerRelated.PlayerHealthManager").GetCurrentHealth();
        }

        private float Speed(dynamic player)
        {
            return Game.Component(game.Server, player, "PlayerRelated.PlayerStats").GetSpeed();
        }

        private float Time()
        {
            return game.Server.Static("UnityEngine.Time", "time");
        }

        [Fact]
        public void ChainShotJumpsFromTheHitPlayerToTheNextOneInReach()
        {
            Arm("Chain Gun");
            Place(sam, 5f);
            Place(kim, 5f, 4f);
            game.FireUntil(riley, () => Lost(kim) > 0f, "kim hit by the jump");
            Assert.InRange(Lost(sam), 8f, 10f);
            Assert.InRange(Lost(kim), 6f, 8f);
        }

        [Fact]
        public void ChargeCannonFiresOnReleaseWithTheDamageGrownByTheHold()
        {
            Arm("Charge Cannon");
            Place(sam, 5f);
            riley.Do("hold Mouse0");
            game.Run(40);
            Assert.Equal(0f, Lost(sam));
            riley.Do("release Mouse0");
            game.RunUntil(() => Lost(sam) > 0f, "sam hit");
            Assert.InRange(Lost(sam), 38f, 40f);
        }

        [Fact]
        public void ClusterShellBurstsIntoChildrenWhereItHits()
        {
            Arm("Cluster Bomb");
            Place(sam, 5f);
            game.FireUntil(riley, () => Game.Find(riley, "Assets.Scripts.Weapons.Types.ClusterBomb.ClusterProjectileChild").Length == 8, "8 children on riley's screen");
            Assert.InRange(Lost(sam), 13f, 15f);
        }

        [Fact]
        public void ClusterChildThatHitsAPlayerBlastsThePlayersAroundIt()
        {
            Arm("Cluster Bomb");
            Place(kim, 5f);
            Place(sam, 6.2f);
            dynamic child = game.Server.Call("UnityEngine.Object", "Instantiate", (object)Game.Component(game.Server, shooter, "Weapons.GunManager").CurrentWeapon.BabyCluster);
            child.transform.position = kim.transform.position;
            dynamic script = Game.Component(game.Server, child, "Weapons.ProjectileScript");
            script.AssociatedPlayer = shooter;
            game.Server.Call("UnityEngine.Networking.NetworkServer", "Spawn", (object)child);
            game.RunUntil(() => Lost(sam) > 0f, "sam blasted");
            Assert.InRange(Lost(kim), 23f, 25f);
            Assert.InRange(Lost(sam), 6f, 8f);
        }

        [Fact]
        public void FullyDrawnCrossbowBoltHitsHardAndFreezes()
        {
            Arm("Crossbow");
            Place(sam, 5f);
            riley.Do("hold Mouse0");
            game.Run(40);
            riley.Do("release Mouse0");
            game.RunUntil(() => Lost(sam) > 0f, "sam hit");
            Assert.InRange(Lost(sam), 28f, 30f);
            Assert.Equal(1f, Speed(sam), 3);
        }

        [Fact]
        public void FreezeShotSlowsTheVictimForTheFreezeDuration()
        {
            Arm("Freeze Ray");
            Place(sam, 5f);
            game.FireUntil(riley, () => Speed(sam) < 10f, "sam frozen");
            var frozen = Time();
            Assert.Equal(1f, Speed(sam), 3);
            game.RunUntil(() => Speed(sam) == 10f, "sam thawed");
            Assert.InRange(Time() - frozen, 0.95f, 1.1f);
        }

        [Fact]
        public void NeedlesStickToTheVictimAndEnoughOfThemExplode()
        {
            Arm("Needler");
            Place(sam, 5f);
            dynamic body = sam.transform.Find("Body");
            riley.Do("hold Mouse0");
            game.RunUntil(() => Game.Find(riley, "Assets.Scripts.Weapons.Types.Needler.NeedleProjectile").Any(n => n.transform.parent != null && n.transform.parent.name == "Body"), "a needle stuck to sam on riley's screen");
            game.RunUntil(() => Lost(sam) >= 45f, "needles exploded");
            riley.Do("release Mouse0");
            Assert.InRange(Lost(sam), 49f, 57f);
            Assert.Empty(((IEnumerable)body.gameObject.GetComponentsInChildren(game.Server.Type("Assets.Scripts.Weapons.Types.Needler.NeedleProjectile"), false)).Cast<object>());
        }

        [Fact]
        public void RicochetShellBurstsIntoARingOfShells()
        {
            Arm("Ricochet");
            Place(sam, 5f);
            game.FireUntil(riley, () => Game.Find(riley, "Assets.Scripts.Weapons.ProjectileScript").Count(p => p.name == "RicochetShell(Clone)") == 8, "8 shells on riley's screen");
            Assert.InRange(Lost(sam), 8f, 10f);
        }

        [Fact]
        public void PoisonTicksOnTheVictimCreditedToTheShooterWhileItsBarShows()
        {
            Arm("Poison Gun");
            Place(sam, 5f);
            game.FireUntil(riley, () => Lost(sam) > 0f, "sam hit");
            var health = Game.Component(game.Server, sam, "PlayerRelated.PlayerHealthManager");
            Assert.InRange(Lost(sam), 3f, 5f);
            dynamic bar = Game.Local(game.Clients[1]).transform.Find("HealthBars/poisonBar");
            game.RunUntil(() => bar.localScale.x > 0.5f, "poison bar on sam's screen");
            game.RunUntil(() => bar.localScale.x == 0f, "poison bar cleared");
            Assert.InRange(Lost(sam), 25f, 31f);
            Assert.Same(shooter, World.Field(health, "lastPlayerHitUs"));
        }

        [Fact]
        public void BoomerangsHitOnTheWayOutAndReturnToBeCaught()
        {
            Arm("Boomerang");
            Place(sam, 2.5f);
            game.FireUntil(riley, () => Game.Find(game.Server, "Assets.Scripts.Weapons.Types.Boomerrang.Boomerrang").Length > 0, "boomerangs thrown");
            var thrown = Time();
            game.RunUntil(() => Game.Find(game.Server, "Assets.Scripts.Weapons.Types.Boomerrang.Boomerrang").Length == 0, "boomerangs caught");
            Assert.InRange(Time() - thrown, 0.4f, 2f);
            Assert.InRange(Lost(sam), 8f, 60f);
            game.RunUntil(() => Game.Find(riley, "Assets.Scripts.Weapons.Types.Boomerrang.Boomerrang").Length == 0, "boomerangs gone on riley's screen");
        }

        [Fact]
        public void PulseRingReachesTheNearerPlayerFirstAndDamagesEachOnceLessWithDistance()
        {
            Arm("Pulse");
            Place(sam, 3f);
            Place(kim, -4.8f);
            game.FireUntil(riley, () => Lost(sam) > 0f, "sam reached");
            Assert.Equal(0f, Lost(kim));
            game.RunUntil(() => Lost(kim) > 0f, "kim reached");
            game.RunUntil(() => Game.Find(game.Server, "Assets.Scripts.Weapons.Types.Pulse.Pulse").Length == 0, "ring gone");
            Assert.InRange(Lost(sam), 13f, 15f);
            // kim, further, loses less (its client drifts it a little meanwhile).
            Assert.InRange(Lost(kim), 9f, Lost(sam) - 1f);
        }

        [Fact]
        public void FlailBallStrikesAPlayerItSwingsThroughOnceAndFollowsItsOwnersTeleport()
        {
            Arm("Flail");
            dynamic ball = null;
            game.RunUntil(() => (ball = Game.Find(game.Server, "Assets.Scripts.Weapons.Types.Flail.FlailBall").FirstOrDefault()) != null, "ball");
            game.Jump(sam, shooter.transform.position + (ball.transform.position - shooter.transform.position) * 0.5f);
            game.RunUntil(() => Lost(sam) > 0f, "sam struck");
            game.Run(10);
            Assert.InRange(Lost(sam), 1f, 40f);
            var before = ball.transform.position;
            game.Jump(shooter, shooter.transform.position + game.Vector(10f, 0f));
            Assert.Equal(10f, (float)(ball.transform.position.x - before.x), 3);
        }

        [Fact]
        public void FlamethrowerBurnsWhileHeldWithItsFlameShowing()
        {
            Arm("Flamethrower");
            Place(sam, 3f);
            riley.Do("hold Mouse0");
            game.RunUntil(() => Lost(sam) >= 6f, "sam burnt twice");
            dynamic weapon = Game.Component(riley, Game.Local(riley), "Weapons.GunManager").CurrentWeapon;
            dynamic flame = weapon.gameObject.GetComponentInChildren(riley.Type("UnityEngine.ParticleSystem"));
            Assert.True(flame.isPlaying);
            riley.Do("release Mouse0");
            game.RunUntil(() => !flame.isPlaying, "flame out on riley's screen");
            var burnt = Lost(sam);
            game.Run(30);
            Assert.True(Lost(sam) <= burnt, "no burn after release");
        }

        [Fact]
        public void HomingMissileSeeksAPlayerOffItsPath()
        {
            Arm("Homing Launcher");
            Place(sam, 4f, 5f);
            riley.Do("hold Mouse0");
            dynamic missile = null;
            game.RunUntil(() => (missile = Game.Find(riley, "Assets.Scripts.Weapons.Types.HomingMissile.HomingMissileReciever").FirstOrDefault()) != null, "missile on riley's screen");
            riley.Do("release Mouse0");
            Assert.True(World.Field(missile, "timeBeforeSearch") < 0.25f, "riley's screen got the search delay");
            game.RunUntil(() => Lost(sam) > 0f, "sam hit");
            Assert.InRange(Lost(sam), 18f, 20f);
        }

        [Fact]
        public void GuidedMissileTurnsWithTheShootersPointer()
        {
            Arm("Guided Missile");
            Place(sam, 3.5f, 5f);
            game.FireUntil(riley, () => Game.Find(game.Server, "Assets.Scripts.Weapons.Types.GuidedMissile.GuidedMissileProjectile").Length > 0, "missile fired");
            Point(0f, 200f);
            game.RunUntil(() => Lost(sam) > 0f, "sam hit");
            Assert.InRange(Lost(sam), 18f, 20f);
        }

        [Fact]
        public void MineSeeksAPlayerNearbyAndBlowsUpOnIt()
        {
            Arm("Mine Layer");
            Place(sam, -5f);
            game.FireUntil(riley, () => Game.Find(game.Server, "Assets.Scripts.Weapons.Types.Mine.Mine").Length > 0, "mine laid");
            game.RunUntil(() => Lost(sam) > 0f, "sam hit");
            Assert.InRange(Lost(sam), 23f, 25f);
            game.Run(1);
            Assert.Empty(Game.Find(game.Server, "Assets.Scripts.Weapons.Types.Mine.Mine"));
        }

        [Fact]
        public void SpikeDashesTheMovingShooterIntoThePlayerAhead()
        {
            Arm("Spike");
            Place(sam, 6f);
            Point(100f, 0f);
            game.FireUntil(riley, () => Lost(sam) > 0f, "sam spiked");
            Assert.InRange(Lost(sam), 1f, 40f);
        }
    }
}
