using System;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary> The fire button fires the weapon on the server; projectiles fly on the clients, damage and push players; the gun overheats; health regenerates. </summary>
    public class FiringTests : IDisposable
    {
        private readonly Game game = new Game();

        public void Dispose()
        {
            game.Dispose();
        }

        private dynamic OnServer(string name)
        {
            return game.Players().Single(p => p.m_PlayerName == name).m_Instance;
        }

        private static dynamic Component(World world, dynamic player, string type)
        {
            return player.GetComponent(world.Type("Assets.Scripts." + type));
        }

        /// <summary>Joins the player with the pointer on it (standing still) and waits out its spawn invulnerability.</summary>
        private World Join(string name)
        {
            var client = game.Join(name);
            client.Do("mouse 640 360");
            var health = Component(game.Server, OnServer(name), "PlayerRelated.PlayerHealthManager");
            game.RunUntil(() => !World.Field(health, "invincible"), "invulnerability of " + name + " over");
            return client;
        }

        private static float Distance(dynamic a, dynamic b)
        {
            return (float)Math.Sqrt(Math.Pow(a.x - b.x, 2) + Math.Pow(a.y - b.y, 2));
        }

        [Fact]
        public void HoldingFireSpawnsProjectilesThatMoveOnTheClient()
        {
            var client = Join("riley");
            client.Do("hold Mouse0");
            var type = client.Type("Assets.Scripts.Weapons.BulletPositionSend");
            dynamic bullet = null;
            game.RunUntil(() => (bullet = client.Call("UnityEngine.Object", "FindObjectOfType", type)) != null, "projectile on the client");
            var start = bullet.transform.position;
            game.Run(6);
            Assert.InRange(Distance(bullet.transform.position, start), 1.5f, 3.5f);
        }

        [Fact]
        public void ShotThatReachesAnotherPlayerLowersItsHealthBarAndPushesIt()
        {
            var riley = Join("riley");
            var sam = Join("sam");
            dynamic shooter = OnServer("riley"), target = OnServer("sam");
            dynamic health = Component(game.Server, target, "PlayerRelated.PlayerHealthManager");
            target.transform.position = shooter.transform.position + shooter.transform.Find("Body").up * 5f;
            var before = target.transform.position;
            riley.Do("hold Mouse0");
            game.RunUntil(() => health.GetCurrentHealth() < 100f, "sam hit");
            riley.Do("release Mouse0");
            Assert.Equal(90f, (float)health.GetCurrentHealth());
            dynamic bar = sam.Static("Assets.Scripts.GameManager", "LocalPlayer").transform.Find("HealthBars/healthBar");
            game.RunUntil(() => bar.localScale.x < 0.95f, "health bar lowered on sam's screen");
            game.Run(60);
            Assert.True(Distance(target.transform.position, before) > 1.5f, "sam pushed");
        }

        [Fact]
        public void HoldingFirePastTheHeatLimitOverheatsTheGunWhichStopsFiringUntilItDrains()
        {
            var client = Join("riley");
            var guns = Component(game.Server, OnServer("riley"), "Weapons.GunManager");
            client.Do("hold Mouse0");
            game.RunUntil(() => World.Field(guns, "overheated"), "overheated");
            float last = World.Field(guns, "lastFireTime");
            client.Do("release Mouse0");
            client.Do("hold Mouse0");
            game.Run(10);
            Assert.Equal(last, (float)World.Field(guns, "lastFireTime"));
            game.RunUntil(() => !World.Field(guns, "overheated"), "drained");
            client.Do("release Mouse0");
            client.Do("hold Mouse0");
            game.Run(10);
            Assert.True(World.Field(guns, "lastFireTime") > last);
        }

        [Fact]
        public void HealthRegeneratesOverTimeUpToTheMaximum()
        {
            Join("riley");
            dynamic health = Component(game.Server, OnServer("riley"), "PlayerRelated.PlayerHealthManager");
            health.TakeDamage(null, "test", 9f, false);
            Assert.Equal(91f, (float)health.GetCurrentHealth());
            game.Run(120);
            Assert.InRange((float)health.GetCurrentHealth(), 95f, 97f);
            game.RunUntil(() => (float)health.GetCurrentHealth() == 100f, "full health");
            game.Run(60);
            Assert.Equal(100f, (float)health.GetCurrentHealth());
        }

        [Fact]
        public void SpawnInvulnerableOrShieldedPlayersTakeNoDamage()
        {
            game.Join("riley");
            dynamic player = OnServer("riley");
            dynamic health = Component(game.Server, player, "PlayerRelated.PlayerHealthManager");
            health.TakeDamage(null, "test", 30f, false);
            Assert.Equal(100f, (float)health.GetCurrentHealth());
            game.RunUntil(() => !World.Field(health, "invincible"), "invulnerability over");
            Component(game.Server, player, "PlayerRelated.PlayerCollisionDetection").HasShield = true;
            health.TakeDamage(null, "test", 30f, false);
            Assert.Equal(100f, (float)health.GetCurrentHealth());
        }
    }
}
