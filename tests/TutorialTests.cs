using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary> A first-time player (or one who presses the tutorial button) joins into the scripted tutorial; its end marks it done. </summary>
    public class TutorialTests : IDisposable
    {
        private readonly Game game = new Game();
        private readonly string prefs = Path.GetTempFileName();

        public void Dispose()
        {
            game.Dispose();
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_FILE", null);
            File.Delete(prefs);
        }

        private bool InTutorial()
        {
            return game.Players().Last().m_Instance.transform.position.y > 150f;
        }

        [Fact]
        public void FirstJoinPlaysTheTutorialToItsEndThenJoinsGoStraightInUnlessTheTutorialButtonIsPressed()
        {
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_FILE", prefs);
            var client = game.Join("riley", ownPrefs: true);
            client.Do("mouse 1280 360");
            Assert.True(InTutorial());
            dynamic player = game.Players().Single().m_Instance;
            game.RunUntil(() => client.Ui().Contains("Tutorial: Bars 0.10 0.15 | frozen") && client.Ui().Contains("TutorialMessage: Welcome!"), "black bars, frozen, welcome");
            float x = player.transform.position.x;
            game.Run(30);
            Assert.InRange((float)player.transform.position.x, x - 0.1f, x + 0.1f);
            Assert.True(client.Static("Assets.Scripts.Tutorial.ClientTutorial", "Tutorial").GetObjectFromIndex(0).GetComponent(client.Type("UnityEngine.CanvasGroup")).alpha > 0.9f);
            game.RunUntil(() => client.Ui().Contains("Tutorial: Bars 0.00 0.00") && !client.Ui().Contains("frozen") && client.Ui().Contains("TutorialMessage: Now fly")
                && client.Ui().Contains("Arrow: >> portal"), "bars gone, freed, sent to the portal");
            game.RunUntil(() => client.Call("UnityEngine.PlayerPrefs", "GetInt", "done-tutorial") == 1 && client.Static("Assets.Scripts.Tutorial.ClientTutorial", "Tutorial") == null, "done, tutorial removed");
            game.RunUntil(() => !InTutorial(), "through the portal into the arena");
            Assert.Empty((Array)game.Server.Call("UnityEngine.Object", "FindObjectsOfType", game.Server.Type("Assets.Scripts.Tutorial.TutorialScript")));
            client.Do("quit");

            game.Join("riley", ownPrefs: true);
            Assert.False(InTutorial());
            game.Join("sam", ownPrefs: true, button: "TutorialButton");
            Assert.True(InTutorial());
        }
    }
}
