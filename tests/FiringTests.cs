/*
 * Each test joins players through Game and waits out spawn invulnerability where hits must count.
 * It acts through a client's fire button or direct health calls on the server. It then checks
 * server fields such as health, overheated and lastFireTime, and sometimes a client's view.
 */
using System;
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

        [Fact]
        public void ShotThatReachesAnotherPlayerLowersItsHealthBarAndPushesIt()
        {
            var riley = game.JoinStill("riley", vulnerable: true);
            var sam = game.JoinStill("sam", vulnerable: true);
            dynamic shooter = game.OnServer("riley"), target = game.OnServer("sam");
            dynamic health = game.OnServer("sam", "PlayerRelated.PlayerHealthManager");
            // Both stand still (no drift after their pointers), riley facing where it does, sam 5 ahead of it.
            WeaponArena.Hold(riley, true);
            WeaponArena.Hold(sam, true);
            // Sam is placed 5 units along the up axis of riley's Body, in riley's line of fire.
            game.Jump(target, shooter.transform.position + shooter.transform.Find("Body").up * 5f);
            var before = target.transform.position;
            game.FireUntil(riley, () => health.GetCurrentHealth() < 100f, "sam hit");
            // A single hit must take exactly 10 health; the wait above stops at the first drop
            // below 100.
            Assert.Equal(90f, (float)health.GetCurrentHealth());
            dynamic bar = Game.Local(sam).transform.Find("HealthBars/healthBar");
            game.RunUntil(() => bar.localScale.x < 0.95f, "health bar lowered on sam's screen");
            game.Run(60);
            // Sixty frames later, sam must be more than 1.5 units from where it stood before the
            // shot.
            Assert.True(Game.Distance(target.transform.position, before) > 1.5f, "sam pushed");
        }

        [Fact]
        public void HoldingFirePastTheHeatLimitOverheatsTheGunWhichStopsFiringUntilItDrains()
        {
            var client = game.JoinStill("riley", vulnerable: true);
            var guns = game.OnServer("riley", "Weapons.GunManager");
            client.Do("hold Mouse0");
            game.RunUntil(() => World.Field(guns, "overheated"), "overheated");
            float last = World.Field(guns, "lastFireTime");
            client.Do("release Mouse0");
            // Pressing again while overheated must leave lastFireTime unchanged over ten frames,
            // meaning no shot is fired.
            client.Do("hold Mouse0");
            game.Run(10);
            Assert.Equal(last, (float)World.Field(guns, "lastFireTime"));
            game.RunUntil(() => !World.Field(guns, "overheated"), "drained");
            client.Do("release Mouse0");
            client.Do("hold Mouse0");
            game.Run(10);
            // After the heat has drained, a new press fires again and lastFireTime moves past the
            // recorded one.
            Assert.True(World.Field(guns, "lastFireTime") > last);
        }

        [Fact]
        public void HealthRegeneratesOverTimeUpToTheMaximum()
        {
            game.JoinStill("riley", vulnerable: true);
            dynamic health = game.OnServer("riley", "PlayerRelated.PlayerHealthManager");
            health.TakeDamage(null, "test", 9f, false);
            Assert.Equal(91f, (float)health.GetCurrentHealth());
            game.Run(120);
            // After 120 frames, health has regenerated from 91 into the range 95 to 97.
            Assert.InRange((float)health.GetCurrentHealth(), 95f, 97f);
            game.RunUntil(() => (float)health.GetCurrentHealth() == 100f, "full health");
            game.Run(60);
            // Regeneration stops at exactly 100, and sixty more frames leave it there.
            Assert.Equal(100f, (float)health.GetCurrentHealth());
        }

        [Fact]
        public void SpawnInvulnerableOrShieldedPlayersTakeNoDamage()
        {
            // Join is used rather than JoinStill with vulnerable, so the player is still
            // spawn-invulnerable and the 30-point hit is ignored.
            game.Join("riley");
            dynamic health = game.OnServer("riley", "PlayerRelated.PlayerHealthManager");
            health.TakeDamage(null, "test", 30f, false);
            Assert.Equal(100f, (float)health.GetCurrentHealth());
            game.RunUntilVulnerable("riley");
            // Setting HasShield directly makes a hit on a vulnerable player ignored as well.
            game.OnServer("riley", "PlayerRelated.PlayerCollisionDetection").HasShield = true;
            health.TakeDamage(null, "test", 30f, false);
            Assert.Equal(100f, (float)health.GetCurrentHealth());
        }
    }
}
