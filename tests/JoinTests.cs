/*
 * Each test joins through Game's menu automation and then reads the server's GameManager player
 * list, a client's UI text or its PlayerPrefs.
 */
using System;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary> A player types a name and presses play: the server creates its player, which the client sees as its own. </summary>
    public class JoinTests : IDisposable
    {
        private readonly Game game = new Game();

        public void Dispose()
        {
            game.Dispose();
        }

        [Fact]
        public void PlayerAppearsWithItsNameAsTheLocalPlayerAndTheHudShows()
        {
            var client = game.Join("riley");
            // One join must give exactly one server player, named as typed.
            Assert.Equal("riley", game.Players().Single().m_PlayerName);
            game.RunUntil(() => client.Ui().Contains("PlayerName: riley"), "name over the player");
            game.RunUntil(() => client.Call("UnityEngine.GameObject", "Find", "Hud").transform.localScale.x < 1.01f, "HUD shown");
            Assert.Contains("GunName: Pistol", client.Ui());
        }

        [Fact]
        public void EmptyNameIsGeneratedAndLongNameIsCut()
        {
            game.Join("");
            game.Join("ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            var names = game.Players().Select(p => (string)p.m_PlayerName).ToArray();
            // An empty name is replaced by a generated name of three words starting with A or An,
            // and a 26-letter name is cut to its first 20 letters.
            Assert.Matches("^An? [A-Z][a-z]+ [A-Z][a-z]+$", names[0]);
            Assert.Equal("ABCDEFGHIJKLMNOPQRST", names[1]);
        }

        [Fact]
        public void NewClientGetsAnExperienceIdAndSendsItBackOnTheNextJoin()
        {
            // KeepPrefs makes both clients share one PlayerPrefs file, so the second client can
            // read the id the first one saved.
            game.KeepPrefs();
            var first = game.Join("riley");
            Guid uuid = game.Players().Single().uuid;
            Assert.NotEqual(Guid.Empty, uuid);
            game.RunUntil(() => first.Call("UnityEngine.PlayerPrefs", "GetString", "exp_uuid") == uuid.ToString(), "saved uuid");
            first.Do("quit");

            game.Join("riley");
            var second = game.Players().Last();
            // The second join, with the same prefs, must report the same uuid on both the server
            // player and its experience manager.
            Assert.Equal(uuid, (Guid)second.uuid);
            Assert.Equal(uuid, (Guid)second.experienceManager.ExpUuid);
        }
    }
}
