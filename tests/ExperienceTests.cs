/*
 * Each test acts on the server through dynamic handles, such as spawning pickups, jumping players
 * or calling the managers directly. It then runs every world with RunUntil or Run until the server
 * state, and often a client's UI text, reflects the change. A new Game per test, disposed
 * afterwards, gives each test its own ports, server and clients.
 */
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

        /// <summary>
        /// Reads the server's static spawnManagerInstance on each call, so it is null until the
        /// spawner has started; the last test waits for that.
        /// </summary>
        private dynamic Spawner()
        {
            return game.Server.Static("Assets.Scripts.ResourceSpawnManager", "spawnManagerInstance");
        }

        /// <summary>A position on the server that far from the given one (in the plane).</summary>
        private object At(dynamic position, float dx, float dy)
        {
            // Returns a new server Vector3 offset in x and y with z set to 0; for example, At(p,
            // 1, 0) is one unit to the right of p.
            return game.Vector((float)position.x + dx, (float)position.y + dy);
        }

        [Fact]
        public void ExperiencePlacedNearAPlayerEndsInItsCountAndBar()
        {
            var client = game.JoinStill("riley");
            dynamic player = game.OnServer("riley"), experience = game.OnServer("riley", "PlayerRelated.PlayerExperienceManager");
            // JoinStill pointed the mouse at the player, so it stays put beside the ten pickups
            // one unit to its right.
            for (var i = 0; i < 10; i++) Spawner().SpawnXp((dynamic)At(player.transform.position, 1f, 0f));
            game.RunUntil(() => experience.GetCurrentExperience() >= 10, "experience collected");
            // The same number fills both placeholders, so the client must show the server's
            // current count as both its xp and its bar percent, for example "Experience: 10 xp,
            // bar 10%".
            game.RunUntil(() => client.Ui().Contains(string.Format("Experience: {0} xp, bar {0}%", experience.GetCurrentExperience())), "count and bar on riley's screen");
        }

        [Fact]
        public void EnoughExperienceChangesTheWeaponAndTheClientShowsItsName()
        {
            var client = game.JoinStill("riley");
            dynamic player = game.OnServer("riley"), guns = game.OnServer("riley", "Weapons.GunManager");
            for (var i = 0; i < 100; i++) Spawner().SpawnXp((dynamic)At(player.transform.position, 0f, 1f));
            // A hundred pickups must move the weapon past the first rank, and the client then has
            // to show Machine Gun at rank 2.
            game.RunUntil(() => guns.CurrentWeapon.WeaponName == "Machine Gun", "weapon changed");
            game.RunUntil(() => client.Ui().Contains("GunNameTop: Machine") && client.Ui().Contains("GunRank: 2"), "new weapon on riley's screen");
        }

        [Fact]
        public void BeingHitDropsExperiencePickupsThatAnotherPlayerCollects()
        {
            game.JoinStill("riley");
            var sam = game.JoinStill("sam");
            dynamic riley = game.OnServer("riley"), samPlayer = game.OnServer("sam");
            dynamic experience = game.OnServer("riley", "PlayerRelated.PlayerExperienceManager");
            game.RunUntilVulnerable("riley");
            // Adds whatever brings the total to exactly 200, so the loss below is the same however
            // much experience riley started with.
            experience.IntakeExperience(200 - experience.GetCurrentExperience());
            var place = riley.transform.position;
            game.OnServer("riley", "PlayerRelated.PlayerHealthManager").TakeDamage(samPlayer, "sam", 10f, true);
            // A hit costs 5 percent of the experience: 10 points' worth of pickups, two of 5.
            Assert.Equal(190, (int)experience.GetCurrentExperience());
            // Riley is jumped 30 units to the right so that, since it collects by proximity, it
            // does not take back its own drop.
            game.Jump(riley, At(place, 30f, 0f));
            var drop = Game.Find(game.Server, "Assets.Scripts.Experience.ExperienceScript");
            Assert.Equal(2, drop.Count(x => x.GetExperienceValue() == 5));
            dynamic dropped = drop.First(x => x.GetExperienceValue() == 5);
            Assert.InRange(Game.Distance(dropped.transform.position, place), 0.01f, 4f);
            // Sam's client must show a 5-point pickup within 0.1 of where the server put it, so
            // the scattered position reaches clients.
            game.RunUntil(() => Game.Find(sam, "Assets.Scripts.Experience.ExperienceScript")
                .Any(x => x.GetExperienceValue() == 5 && Game.Distance(x.transform.position, dropped.transform.position) < 0.1f), "drop scattered on sam's screen");
            dynamic samExperience = game.OnServer("sam", "PlayerRelated.PlayerExperienceManager");
            int before = samExperience.GetCurrentExperience();
            game.Jump(samPlayer, dropped.transform.position);
            game.RunUntil(() => samExperience.GetCurrentExperience() >= before + 5, "sam collects the drop");
        }

        [Fact]
        public void HealthShieldAndSpeedPickupsHealShieldAndBoost()
        {
            var client = game.JoinStill("riley");
            dynamic player = game.OnServer("riley"), spawner = Spawner();
            dynamic health = game.OnServer("riley", "PlayerRelated.PlayerHealthManager");
            game.RunUntilVulnerable("riley");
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
            Assert.InRange((float)game.OnServer("riley", "PlayerRelated.PlayerStats").GetSpeed(), 15.9f, 16.1f);
            game.RunUntil(() => client.Ui().Contains("| shield | boosted | pickups"), "shield and boost on riley's screen");
            Assert.Empty(Game.Find(game.Server, "Assets.Scripts.PowerUpRelated.PowerUpBoundsChecker"));
        }

        [Fact]
        public void FlyingIntoAWallHurtsAndBumpsBackAndAtZeroHealthKills()
        {
            var client = game.JoinStill("riley");
            dynamic player = game.OnServer("riley");
            dynamic health = game.OnServer("riley", "PlayerRelated.PlayerHealthManager");
            game.RunUntilVulnerable("riley");
            dynamic wall = game.Server.Call("UnityEngine.GameObject", "Find", "Walls/right").transform.position;
            game.Jump(player, At(wall, -6f, 0f));
            // JoinStill's pointer at 640, 360 keeps the player still; moving it to 1280, 360
            // steers toward the right wall, six units away.
            client.Do("mouse 1280 360");
            game.RunUntil(() => health.GetCurrentHealth() < 100f, "wall hit");
            Assert.InRange((float)health.GetCurrentHealth(), 80f, 82f);
            float hitX = player.transform.position.x;
            game.Run(20);
            // Twenty frames after the hit, the player must be more than one unit left of the hit
            // position, pushed back from the right wall.
            Assert.True(player.transform.position.x < hitX - 1f, "bumped back");

            // From about 81 this leaves roughly 11, and the wait below needs Dead to be set while
            // the pointer still steers into the wall.
            health.TakeDamage(null, "test", 70f, false);
            game.RunUntil(() => health.Dead, "killed by the wall");
        }

        [Fact]
        public void PortalMovesThePlayerToItsExit()
        {
            var client = game.JoinStill("riley");
            dynamic player = game.OnServer("riley");
            dynamic portal = game.Server.Call("UnityEngine.GameObject", "Find", "Portal1").GetComponent(game.Server.Type("Assets.Scripts.PortalRelated.PortalScript"));
            var exit = portal.ExitPortal.transform.position;
            game.Jump(player, portal.transform.position);
            game.RunUntil(() => Game.Distance(player.transform.position, exit) < 1f, "through the portal");
            // The client's view of its own player is checked with a wider 10-unit margin than the
            // server's 1 unit.
            game.RunUntil(() => Game.Distance(Game.Local(client).transform.position, exit) < 10f, "at the exit on riley's screen");
        }

        [Fact]
        public void ExperienceRanksUpAtEachCapThenEntersTheMysteryBoxStageAndLossStopsAtTheRankFloor()
        {
            game.JoinStill("riley");
            dynamic experience = game.OnServer("riley", "PlayerRelated.PlayerExperienceManager"), guns = game.OnServer("riley", "Weapons.GunManager");
            int start = experience.GetCurrentExperience();
            // Sets experience to exactly 90 whatever the start, which is still rank 1; 20 more
            // makes 110, which reaches rank 2.
            experience.IntakeExperience(90 - start);
            Assert.Equal(1, (int)experience.GetCurrentRank());
            experience.IntakeExperience(20);
            Assert.Equal(2, (int)experience.GetCurrentRank());
            Assert.Equal(221, (int)World.Field(experience, "currentLevelCap"));
            Assert.Equal("Machine Gun", (string)guns.CurrentWeapon.WeaponName);
            // 110 - 50 would be 60, but the loss stops at 100, the floor of rank 2.
            experience.LoseExperience(50);
            Assert.Equal(100, (int)experience.GetCurrentExperience());

            // 100 + 5000 = 5100 reaches rank 19 and the last weapon, Spike, sets isPassedLastLevel
            // and gives a cap of 5513.
            experience.IntakeExperience(5000);
            Assert.Equal(19, (int)experience.GetCurrentRank());
            Assert.Equal("Spike", (string)guns.CurrentWeapon.WeaponName);
            Assert.True(World.Field(experience, "isPassedLastLevel"));
            Assert.Equal(5513, (int)World.Field(experience, "currentLevelCap"));
            experience.IntakeExperience(500);
            // Past the last level the cap moves with the intake: experience goes to 5600 and the
            // cap grows by the same 500, from 5513 to 6013.
            Assert.Equal(6013, (int)World.Field(experience, "currentLevelCap"));
            experience.LoseExperience(1000);
            // 5600 - 1000 would be 4600, but the loss stops at 5513, the cap set on passing the
            // last level.
            Assert.Equal(5513, (int)experience.GetCurrentExperience());
        }

        [Fact]
        public void PowerUpOutsideTheWallsIsRemoved()
        {
            game.RunUntil(() => Spawner() != null, "spawner started");
            dynamic spawner = Spawner();
            dynamic powerUp = spawner.SpawnPowerup(World.Field(spawner, "speedObject"), (dynamic)At(game.Server.Call("UnityEngine.GameObject", "Find", "Walls/right").transform.position, 5f, 0f));
            // The dynamic handle compares with null through Unity's object equality, so this waits
            // until the server destroys the power-up.
            game.RunUntil(() => powerUp == null, "power-up removed");
        }
    }
}
