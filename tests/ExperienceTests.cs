using System;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary> Players collect experience and power-ups by flying near; experience levels the weapon; hits drop experience; walls hurt; portals carry. </summary>
    public class ExperienceTests : IDisposable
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

        private dynamic Component(dynamic player, string type)
        {
            return player.GetComponent(game.Server.Type("Assets.Scripts." + type));
        }

        private dynamic Spawner()
        {
            return game.Server.Static("Assets.Scripts.ResourceSpawnManager", "spawnManagerInstance");
        }

        private object At(dynamic position, float dx, float dy)
        {
            return Activator.CreateInstance(game.Server.Type("UnityEngine.Vector3"), (float)position.x + dx, (float)position.y + dy, 0f);
        }

        private void Jump(dynamic player, object to)
        {
            Component(player, "PlayerRelated.Control.PlayerMovement").PortalJumpToPosition((dynamic)to);
        }

        /// <summary>Joins the player standing still (the pointer on it).</summary>
        private World Join(string name)
        {
            var client = game.Join(name);
            client.Do("mouse 640 360");
            return client;
        }

        private static float Distance(dynamic a, dynamic b)
        {
            return (float)Math.Sqrt(Math.Pow(a.x - b.x, 2) + Math.Pow(a.y - b.y, 2));
        }

        [Fact]
        public void ExperiencePlacedNearAPlayerEndsInItsCountAndBar()
        {
            var client = Join("riley");
            dynamic player = OnServer("riley"), experience = Component(player, "PlayerRelated.PlayerExperienceManager");
            for (var i = 0; i < 10; i++) Spawner().SpawnXp((dynamic)At(player.transform.position, 1f, 0f));
            game.RunUntil(() => experience.GetCurrentExperience() >= 10, "experience collected");
            game.RunUntil(() => client.Ui().Contains(string.Format("Experience: {0} xp, bar {0}%", experience.GetCurrentExperience())), "count and bar on riley's screen");
        }

        [Fact]
        public void EnoughExperienceChangesTheWeaponAndTheClientShowsItsName()
        {
            var client = Join("riley");
            dynamic player = OnServer("riley");
            for (var i = 0; i < 100; i++) Spawner().SpawnXp((dynamic)At(player.transform.position, 0f, 1f));
            game.RunUntil(() => Component(player, "Weapons.GunManager").CurrentWeapon.WeaponName == "Machine Gun", "weapon changed");
            game.RunUntil(() => client.Ui().Contains("GunNameTop: Machine") && client.Ui().Contains("GunRank: 2"), "new weapon on riley's screen");
        }

        [Fact]
        public void BeingHitDropsExperiencePickupsThatAnotherPlayerCollects()
        {
            Join("riley");
            var sam = Join("sam");
            dynamic riley = OnServer("riley"), samPlayer = OnServer("sam");
            dynamic experience = Component(riley, "PlayerRelated.PlayerExperienceManager");
            game.RunUntil(() => !World.Field(Component(riley, "PlayerRelated.PlayerHealthManager"), "invincible"), "invulnerability over");
            experience.IntakeExperience(200 - experience.GetCurrentExperience());
            var place = riley.transform.position;
            Component(riley, "PlayerRelated.PlayerHealthManager").TakeDamage(samPlayer, "sam", 10f, true);
            // A hit costs 5 percent of the experience: 10 points' worth of pickups, two of 5.
            Assert.Equal(190, (int)experience.GetCurrentExperience());
            Jump(riley, At(place, 30f, 0f));
            dynamic drop = game.Server.Call("UnityEngine.Object", "FindObjectsOfType", game.Server.Type("Assets.Scripts.Experience.ExperienceScript"));
            Assert.Equal(2, ((Array)drop).Cast<dynamic>().Count(x => x.GetExperienceValue() == 5));
            dynamic dropped = ((Array)drop).Cast<dynamic>().First(x => x.GetExperienceValue() == 5);
            Assert.InRange(Distance(dropped.transform.position, place), 0.01f, 4f);
            var script = sam.Type("Assets.Scripts.Experience.ExperienceScript");
            game.RunUntil(() => ((Array)sam.Call("UnityEngine.Object", "FindObjectsOfType", script)).Cast<dynamic>()
                .Any(x => x.GetExperienceValue() == 5 && Distance(x.transform.position, dropped.transform.position) < 0.1f), "drop scattered on sam's screen");
            int before = Component(samPlayer, "PlayerRelated.PlayerExperienceManager").GetCurrentExperience();
            Jump(samPlayer, dropped.transform.position);
            game.RunUntil(() => Component(samPlayer, "PlayerRelated.PlayerExperienceManager").GetCurrentExperience() >= before + 5, "sam collects the drop");
        }

        [Fact]
        public void HealthShieldAndSpeedPickupsHealShieldAndBoost()
        {
            var client = Join("riley");
            dynamic player = OnServer("riley"), spawner = Spawner();
            dynamic health = Component(player, "PlayerRelated.PlayerHealthManager");
            game.RunUntil(() => !World.Field(health, "invincible"), "invulnerability over");
            health.TakeDamage(null, "test", 50f, false);
            spawner.SpawnPowerup(World.Field(spawner, "healthObject"), (dynamic)At(player.transform.position, 0f, 0f));
            game.Run(2);
            Assert.InRange((float)health.GetCurrentHealth(), 75f, 77f);

            spawner.SpawnPowerup(World.Field(spawner, "shieldObject"), (dynamic)At(player.transform.position, 0f, 0f));
            spawner.SpawnPowerup(World.Field(spawner, "speedObject"), (dynamic)At(player.transform.position, 0f, 0f));
            game.Run(2);
            float before = health.GetCurrentHealth();
            health.TakeDamage(null, "test", 30f, false);
            Assert.Equal(before, (float)health.GetCurrentHealth());
            Assert.InRange((float)Component(player, "PlayerRelated.PlayerStats").GetSpeed(), 15.9f, 16.1f);
            game.RunUntil(() => client.Ui().Contains("| shield | boosted | pickups"), "shield and boost on riley's screen");
            Assert.Empty((Array)game.Server.Call("UnityEngine.Object", "FindObjectsOfType", game.Server.Type("Assets.Scripts.PowerUpRelated.PowerUpBoundsChecker")));
        }

        [Fact]
        public void FlyingIntoAWallHurtsAndBumpsBackAndAtZeroHealthKills()
        {
            var client = Join("riley");
            dynamic player = OnServer("riley");
            dynamic health = Component(player, "PlayerRelated.PlayerHealthManager");
            game.RunUntil(() => !World.Field(health, "invincible"), "invulnerability over");
            dynamic wall = game.Server.Call("UnityEngine.GameObject", "Find", "Walls/right").transform.position;
            Jump(player, At(wall, -6f, 0f));
            client.Do("mouse 1280 360");
            game.RunUntil(() => health.GetCurrentHealth() < 100f, "wall hit");
            Assert.InRange((float)health.GetCurrentHealth(), 80f, 82f);
            float hitX = player.transform.position.x;
            game.Run(20);
            Assert.True(player.transform.position.x < hitX - 1f, "bumped back");

            health.TakeDamage(null, "test", 70f, false);
            game.RunUntil(() => health.Dead, "killed by the wall");
        }

        [Fact]
        public void PortalMovesThePlayerToItsExit()
        {
            var client = Join("riley");
            dynamic player = OnServer("riley");
            dynamic portal = game.Server.Call("UnityEngine.GameObject", "Find", "Portal1").GetComponent(game.Server.Type("Assets.Scripts.PortalRelated.PortalScript"));
            var exit = portal.ExitPortal.transform.position;
            Jump(player, portal.transform.position);
            game.RunUntil(() => Distance(player.transform.position, exit) < 1f, "through the portal");
            game.RunUntil(() => Distance(client.Static("Assets.Scripts.GameManager", "LocalPlayer").transform.position, exit) < 10f, "at the exit on riley's screen");
        }

        [Fact]
        public void ExperienceRanksUpAtEachCapThenEntersTheMysteryBoxStageAndLossStopsAtTheRankFloor()
        {
            Join("riley");
            dynamic player = OnServer("riley");
            dynamic experience = Component(player, "PlayerRelated.PlayerExperienceManager"), guns = Component(player, "Weapons.GunManager");
            int start = experience.GetCurrentExperience();
            experience.IntakeExperience(90 - start);
            Assert.Equal(1, (int)experience.GetCurrentRank());
            experience.IntakeExperience(20);
            Assert.Equal(2, (int)experience.GetCurrentRank());
            Assert.Equal(221, (int)World.Field(experience, "currentLevelCap"));
            Assert.Equal("Machine Gun", (string)guns.CurrentWeapon.WeaponName);
            experience.LoseExperience(50);
            Assert.Equal(100, (int)experience.GetCurrentExperience());

            experience.IntakeExperience(5000);
            Assert.Equal(19, (int)experience.GetCurrentRank());
            Assert.Equal("Spike", (string)guns.CurrentWeapon.WeaponName);
            Assert.True(World.Field(experience, "isPassedLastLevel"));
            Assert.Equal(5513, (int)World.Field(experience, "currentLevelCap"));
            experience.IntakeExperience(500);
            Assert.Equal(6013, (int)World.Field(experience, "currentLevelCap"));
            experience.LoseExperience(1000);
            Assert.Equal(5513, (int)experience.GetCurrentExperience());
        }

        [Fact]
        public void PowerUpOutsideTheWallsIsRemoved()
        {
            game.RunUntil(() => Spawner() != null, "spawner started");
            dynamic spawner = Spawner();
            dynamic powerUp = spawner.SpawnPowerup(World.Field(spawner, "speedObject"), (dynamic)At(game.Server.Call("UnityEngine.GameObject", "Find", "Walls/right").transform.position, 5f, 0f));
            game.RunUntil(() => powerUp == null, "power-up removed");
        }
    }
}
