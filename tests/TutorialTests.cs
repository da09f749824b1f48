using System;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary> A first-time player (or one who presses the tutorial button) joins into the scripted tutorial; its end marks it done. </summary>
    public class TutorialTests : IDisposable
    {
        private readonly Game game = new Game();

        public void Dispose()
        {
            game.Dispose();
        }

        private bool InTutorial()
        {
            // Above y 150 is the tutorial. Last() is the player who joined most recently.
            return game.Players().Last().m_Instance.transform.position.y > 150f;
        }

        [Fact]
        public void FirstJoinPlaysTheTutorialToItsEndThenJoinsGoStraightInUnlessTheTutorialButtonIsPressed()
        {
            game.KeepPrefs();
            var client = game.Join("riley", ownPrefs: true);
            client.Do("mouse 1280 360");
            Assert.True(InTutorial());
            dynamic player = game.Players().Single().m_Instance;
            game.RunUntil(() => client.Ui().Contains("Tutorial: Bars 0.10 0.15 | frozen") && client.Ui().Contains("TutorialMessage: Welcome!"), "black bars, frozen, welcome");
            float x = player.transform.position.x;
            game.Run(30);
            // With the pointer off to the right, the frozen player must stay within 0.1 units over
            // 30 frames.
            Assert.InRange((float)player.transform.position.x, x - 0.1f, x + 0.1f);
            Assert.True(client.Static("Assets.Scripts.Tutorial.ClientTutorial", "Tutorial").GetObjectFromIndex(0).GetComponent(client.Type("UnityEngine.CanvasGroup")).alpha > 0.9f);
            game.RunUntil(() => !client.Ui().Contains("frozen") && client.Ui().Contains("TutorialMessage: Fly over the experience"), "freed, sent to collect");
            game.RunUntil(() => client.Ui().Contains("TutorialMessage: Experience collected: 1/3"), "the first pickup counted");
            game.RunUntil(() => client.Ui().Contains("TutorialMessage: Now shoot the target!") && client.Ui().Contains("Tutorial: Bars 0.00 0.00"), "all collected, bars gone, the target's turn");
            // The leaderboard stays hidden for the whole tutorial.
            Assert.DoesNotContain("Rank1Name", client.Ui());
            client.Do("mouse 640 360");
            dynamic spawner = Game.Find(game.Server, "Assets.Scripts.PlayerRelated.PrefabSpawnPoint").Single();
            var target = spawner.Spawned.GetComponent(game.Server.Type("Assets.Scripts.PlayerRelated.PlayerHealthManager"));
            // The 1000 damage must land only once the target can be hurt.
            game.RunUntil(() => !World.Field(target, "invincible"), "the target can be hurt");
            target.TakeDamage(player, "riley", 1000f, false);
            game.RunUntil(() => client.Ui().Contains("TutorialMessage: Now fly") && client.Ui().Contains("Arrow: >> portal"), "target killed, sent to the portal");
            Assert.DoesNotContain("Rank1Name", client.Ui());
            // The player is jumped onto the portal instead of being flown there.
            game.Jump(player, Game.Find(game.Server, "Assets.Scripts.Tutorial.TutorialScript").Single().transform.Find("Portal").position);
            game.RunUntil(() => client.Call("UnityEngine.PlayerPrefs", "GetInt", "done-tutorial") == 1 && client.Static("Assets.Scripts.Tutorial.ClientTutorial", "Tutorial") == null, "done, tutorial removed");
            game.RunUntil(() => !InTutorial(), "through the portal into the arena");
            Assert.Empty(Game.Find(game.Server, "Assets.Scripts.Tutorial.TutorialScript"));
            client.Do("quit");

            // This second join depends on the done-tutorial pref left by the first, so it goes
            // straight into the arena.
            game.Join("riley", ownPrefs: true);
            Assert.False(InTutorial());
            var sam = game.Join("sam", ownPrefs: true, button: "TutorialButton");
            Assert.True(InTutorial());

            // Sam leaves in the middle: the tutorial goes with its player, with no error.
            int errors = game.Server.Static("UnityEngine.Host.Engine", "ExceptionCount");
            game.Clients.Remove(sam);
            sam.Dispose();
            game.RunUntil(() => Game.Find(game.Server, "Assets.Scripts.Tutorial.TutorialScript").Length == 0, "sam's tutorial gone");
            // 60 more frames give any late error time to show.
            game.Run(60);
            Assert.Equal(errors, (int)game.Server.Static("UnityEngine.Host.Engine", "ExceptionCount"));
        }
    }
}
