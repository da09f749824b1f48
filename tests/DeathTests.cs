/*
 * Each test makes its own Game (a new one per test, since xUnit builds a fresh instance per test)
 * and joins players with JoinStill. It then causes deaths through server-side components reached
 * as dynamic. Finally it waits with RunUntil until the result shows on a client's UI or in the
 * server's counters. Experience is read on the server right after a death, when the death penalty
 * has already been taken. The respawn share is then checked against that value: with 200
 * experience a death leaves 160, a plain respawn gives back 80 and a respawn after the reward ad
 * gives 128.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary> A player whose health runs out dies: the killer is credited, the victim drops its experience, sees the death screen and respawns. </summary>
    public class DeathTests : IDisposable
    {
        private readonly Game game = new Game();

        public void Dispose()
        {
            game.Dispose();
        }

        private void RunUntilDeathScreen(World client, string killer)
        {
            // The death screen names the killer inside a color tag, so the match is on the exact
            // text, including the tag.
            game.RunUntil(() => client.Ui().Contains("DeathMessage: You were killed by <color=#FF0096>" + killer + "</color>!"), "death screen naming " + killer);
        }

        /// <summary>Kills the player by the wall and presses the death screen's button; returns the experience it died with and the one it respawned with.</summary>
        private Tuple<int, int> DieAndPress(World client, string name, string button)
        {
            game.OnServer(name, "PlayerRelated.PlayerHealthManager").ForceDeath("the wall", true);
            // Read just after ForceDeath, so this is the experience left after the death penalty
            // (200 becomes 160), not the amount before the death.
            int kept = game.OnServer(name, "PlayerRelated.PlayerExperienceManager").GetCurrentExperience();
            // Game.Local turning null is taken as the sign that the local player is dead. Turning
            // non-null again marks the respawn.
            game.RunUntil(() => Game.Local(client) == null, "death of " + name);
            client.Do("click " + button);
            game.RunUntil(() => Game.Local(client) != null, "respawn of " + name);
            return Tuple.Create(kept, (int)game.OnServer(name, "PlayerRelated.PlayerExperienceManager").GetCurrentExperience());
        }

        [Fact]
        public void PlayerShotDeadSeesItsKillerWhoSeesTheKillAndCountsIt()
        {
            var riley = game.JoinStill("riley", vulnerable: true);
            var sam = game.JoinStill("sam", vulnerable: true);
            dynamic shooter = game.OnServer("riley");
            dynamic target = game.OnServer("sam");
            // Sam is weakened by 95 damage before the shooting starts.
            game.OnServer("sam", "PlayerRelated.PlayerHealthManager").TakeDamage(null, "test", 95f, false);
            WeaponArena.Hold(riley, true);
            WeaponArena.Hold(sam, true);
            // Puts sam 5 units out along the up axis of riley's Body before riley fires.
            game.Jump(target, shooter.transform.position + shooter.transform.Find("Body").up * 5f);
            riley.Do("hold Mouse0");
            // The killer shown to the victim is the weapon's owner together with the weapon, not
            // the bare name.
            RunUntilDeathScreen(sam, "riley's Pistol");
            riley.Do("release Mouse0");
            game.RunUntil(() => riley.Ui().Contains("KillMessage: You killed sam!"), "kill message");
            Assert.Equal(1, (int)game.OnServer("riley", "PlayerRelated.PlayerKillManager").Kills);
            dynamic local = Game.Local(riley);
            // The kill count is checked twice: on the server first, then on riley's local copy,
            // which may only catch up some frames later.
            game.RunUntil(() => local.GetComponent(riley.Type("Assets.Scripts.PlayerRelated.PlayerKillManager")).Kills == 1, "kill count on riley's screen");
        }

        [Fact]
        public void DeadPlayersExperienceDropsOnTheFloorAsPickups()
        {
            var riley = game.JoinStill("riley", vulnerable: true);
            game.JoinStill("sam", vulnerable: true);
            var experience = game.OnServer("sam", "PlayerRelated.PlayerExperienceManager");
            dynamic spot = experience.transform.position;
            // Counts the experience pickups on riley's client within 5 units, in both x and y, of
            // where sam stood. A rise over the earlier count means pickups were dropped there.
            Func<int> near = () => Game.Find(riley, "Assets.Scripts.Experience.ExperienceScript")
                .Count(p => (bool)(Math.Abs(p.transform.position.x - spot.x) < 5f && Math.Abs(p.transform.position.y - spot.y) < 5f));
            var before = near();
            // Tops the experience up to exactly 200. With 30 already held, it adds 170.
            experience.IntakeExperience(200 - experience.GetCurrentExperience());
            game.OnServer("sam", "PlayerRelated.PlayerHealthManager").ForceDeath("the wall", true);
            // Death costs 20 percent of the experience.
            Assert.Equal(160, (int)experience.GetCurrentExperience());
            game.RunUntil(() => near() > before, "pickups where sam died, on riley's screen");
        }

        [Fact]
        public void RespawnGivesBackTheRespawnShareOfTheExperience()
        {
            var sam = game.JoinStill("sam", vulnerable: true);
            game.OnServer("sam", "PlayerRelated.PlayerExperienceManager").IntakeExperience(200);
            // Zoomed out, with a zoom shorter than a second: death zooms back all the way.
            dynamic camera = sam.Static("UnityEngine.Camera", "main");
            dynamic zoom = camera.GetComponent(sam.Type("Assets.Scripts.UITools.CameraZoomManager"));
            // Sets the private zoomDuration field through reflection to half a second, so the zoom
            // back finishes quickly.
            zoom.GetType().GetField("zoomDuration", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(zoom, 0.5f);
            camera.orthographicSize = 30f;
            var xp = DieAndPress(sam, "sam", "RespawnButton");
            // The plain respawn returns half of what was kept, so 160 gives 80. The cast truncates
            // any fraction.
            Assert.Equal((int)(xp.Item1 * 0.5f), xp.Item2);
            game.RunUntil(() => !World.Field(zoom, "adjust"), "zoom back done");
            // After the death, the zoom goes from the 30 set above back to 15.
            Assert.Equal(15f, (float)camera.orthographicSize);
            // The reward button was offered and not taken.
            Assert.Contains((KeyValuePair<string, IDictionary<string, object>>[])sam.Static("UnityEngine.Host.Records", "AnalyticsEvents"),
                e => e.Key == "offeredRewardAd" && (string)e.Value["playerDecision"] == "didntWatchAd");
        }

        [Fact]
        public void RespawnAfterTheRewardAdGivesTheRewardShare()
        {
            var sam = game.JoinStill("sam", vulnerable: true);
            game.OnServer("sam", "PlayerRelated.PlayerExperienceManager").IntakeExperience(200);
            var xp = DieAndPress(sam, "sam", "RewardButton");
            // A respawn after the reward button returns 80 percent of what was kept: 160 gives
            // 128.
            Assert.Equal((int)(xp.Item1 * 0.8f), xp.Item2);
            Assert.Contains("rewardedVideo", (string[])sam.Static("UnityEngine.Host.Records", "AdsShown"));
        }

        [Fact]
        public void DeathByTheWallCreditsTheLastAttackerOrElseNamesTheWall()
        {
            game.JoinStill("riley", vulnerable: true);
            var sam = game.JoinStill("sam", vulnerable: true);
            var alex = game.JoinStill("alex", vulnerable: true);
            dynamic shooter = game.OnServer("riley");
            var health = game.OnServer("sam", "PlayerRelated.PlayerHealthManager");
            // The 10 damage from riley makes him sam's last attacker, so the wall death is
            // credited to riley. Alex, never hit, dies "by the wall", and riley ends with just the
            // one kill.
            health.TakeDamage(shooter, "riley", 10f, false);
            health.ForceDeath("the wall", true);
            RunUntilDeathScreen(sam, "riley");
            game.OnServer("alex", "PlayerRelated.PlayerHealthManager").ForceDeath("the wall", true);
            RunUntilDeathScreen(alex, "the wall");
            Assert.Equal(1, (int)game.OnServer("riley", "PlayerRelated.PlayerKillManager").Kills);
        }

        [Fact]
        public void BackToTheMenuForgetsTheKeptExperienceAndResetsTheCamera()
        {
            var sam = game.JoinStill("sam", vulnerable: true);
            game.OnServer("sam", "PlayerRelated.PlayerExperienceManager").IntakeExperience(200);
            game.OnServer("sam", "PlayerRelated.PlayerHealthManager").ForceDeath("the wall", true);
            RunUntilDeathScreen(sam, "the wall");
            sam.Do("click BackButton");
            dynamic camera = sam.Call("UnityEngine.GameObject", "Find", "Main Camera").transform;
            game.RunUntil(() => camera.position.x == 0f && camera.position.y == 0f, "camera reset");
            // Ten more frames check that the camera stays at the origin and does not drift back.
            game.Run(10);
            Assert.Equal(0f, (float)camera.position.x);
            var old = Game.Local(sam);
            sam.Do("click PlayButton");
            game.RunUntil(() => Game.Local(sam) != old, "new player");
            // The new player starts at 0, so the experience kept from the earlier death is not
            // carried over.
            Assert.Equal(0, (int)game.OnServer("sam", "PlayerRelated.PlayerExperienceManager").GetCurrentExperience());
        }

        [Fact]
        public void EveryThirdDeathShowsTheInterstitialAdOnAMobile()
        {
            var sam = game.JoinStill("sam", vulnerable: true);
            dynamic death = sam.Call("UnityEngine.Object", "FindObjectOfType", sam.Type("Assets.Scripts.PlayerRelated.PlayerDeath"));
            // Two deaths on the default platform show no ad. The client then claims to be Android,
            // and only the third death shows the "video" ad.
            for (var i = 0; i < 2; i++)
            {
                DieAndPress(sam, "sam", "RespawnButton");
                Assert.False(World.Field(death, "msg").ShowAd);
            }
            sam.Type("UnityEngine.Host.Build").GetProperty("Platform").SetValue(null, Enum.Parse(sam.Type("UnityEngine.RuntimePlatform"), "Android"));
            game.OnServer("sam", "PlayerRelated.PlayerHealthManager").ForceDeath("the wall", true);
            game.RunUntil(() => ((string[])sam.Static("UnityEngine.Host.Records", "AdsShown")).Contains("video"), "interstitial on the third death");
        }

        [Fact]
        public void KillEarnsSessionPointsThatBuyTheNamedStatTierTheyCover()
        {
            game.JoinStill("riley", vulnerable: true);
            game.JoinStill("sam", vulnerable: true);
            dynamic shooter = game.OnServer("riley");
            // 100 damage from riley kills sam, which gives riley's session 10 points.
            game.OnServer("sam", "PlayerRelated.PlayerHealthManager").TakeDamage(shooter, "riley", 100f, false);
            string session = game.OnServer("riley", "PlayerRelated.Points.PlayerPointsManager").SessionId;
            dynamic points = game.Server.Static("Assets.Scripts.SessionPoints.ServerSessionPointsManager", "Instance");
            Assert.Equal(10, (int)points.GetPoints(session));

            dynamic loader = game.OnServer("riley", "Stats.StatLoader");
            dynamic stat = ((System.Collections.IEnumerable)World.Field(loader, "masterList").List).Cast<dynamic>().First(s => s.name == "maxHealth");
            // A new tier costing 10 points is added to maxHealth through its private pointCost
            // field.
            var tier = Activator.CreateInstance(game.Server.Type("Assets.Scripts.Stats.Data.StatTier"));
            tier.GetType().GetField("pointCost", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(tier, 10);
            stat.Tiers.Add((dynamic)tier);
            // A call with 9, and then one with 10 that names no tier, leave the stat at 0. Only 10
            // with "maxHealth_1" raises it to 1, and that spends all 10 points.
            loader.SetStatTier(session, 9, "maxHealth_1");
            loader.SetStatTier(session, 10, "");
            Assert.Equal(0, (int)World.Field(loader, "stats")[stat]);
            loader.SetStatTier(session, 10, "maxHealth_1");
            Assert.Equal(1, (int)World.Field(loader, "stats")[stat]);
            Assert.Equal(0, (int)points.GetPoints(session));
        }
    }
}
