/*
 * Drives whole game sessions through the Game helper and checks movement as the server, the owning
 * client and another client each see it. Tests place players with Game.Jump and steer them by
 * sending mouse positions to a client. They then advance every world with Run or RunUntil before
 * comparing positions. Each test owns a Game that Dispose tears down. Seen finds a remote player
 * on a client by matching names among the networked objects that client knows.
 */
using System;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary> The pointer steers the player: the server moves it, its client predicts it, the others see it; players bounce apart. </summary>
    public class MovementTests : IDisposable
    {
        /// <summary>
        /// One Game per test, since xUnit builds a fresh instance for each.
        /// </summary>
        private readonly Game game = new Game();

        public void Dispose()
        {
            game.Dispose();
        }

        /// <summary>The player of that name as the client sees it.</summary>
        private static dynamic Seen(World client, string name)
        {
            // The component type is looked up in the client's world and matched against each
            // networked object there; null comes back while no object carries that name.
            var setup = client.Type("Assets.Scripts.PlayerRelated.PlayerNetworkSetup");
            foreach (dynamic identity in client.Static("UnityEngine.Networking.ClientScene", "objects").Values)
                if (identity.GetComponent(setup)?.PlayerName == name) return identity.gameObject;
            return null;
        }

        [Fact]
        public void PointerToTheRightMovesThePlayerRightOnTheServerAndOnItsScreen()
        {
            var client = game.Join("riley");
            dynamic mine = Game.Local(client), server = game.OnServer("riley");
            // Moving the player to x = -10 gives it a known start before it is steered.
            game.Jump(server, game.Vector(-10f, 0f));
            client.Do("mouse 640 360");
            // The 90 frames with the pointer at 640 360 let positions settle before the start
            // values are read.
            game.Run(90);
            float startX = server.transform.position.x, startY = server.transform.position.y, seenX = mine.transform.position.x;
            client.Do("mouse 1280 360");
            game.Run(90);
            // Over 90 frames the server copy must move 10 to 16 units right while y drifts at most
            // half a unit. The client's predicted copy must move by the same range and stay within
            // 1.5 units of the server.
            Assert.InRange(server.transform.position.x - startX, 10f, 16f);
            Assert.InRange(server.transform.position.y - startY, -0.5f, 0.5f);
            Assert.InRange(mine.transform.position.x - seenX, 10f, 16f);
            Assert.InRange(Game.Distance(mine.transform.position, server.transform.position), 0f, 1.5f);
            client.Do("mouse 640 360");
            // Once the pointer is back, the prediction must converge to within 0.3 units of the
            // server, not merely stay near it.
            game.RunUntil(() => Game.Distance(mine.transform.position, server.transform.position) <= 0.3f, "riley's screen catches up with the server");
        }

        [Fact]
        public void OtherClientSeesThePlayerMoveAndTurn()
        {
            var riley = game.JoinStill("riley");
            var sam = game.JoinStill("sam");
            game.Jump(game.OnServer("riley"), game.Vector(10f, 0f));
            game.Jump(game.OnServer("sam"), game.Vector(0f, 10f));
            game.Run(90);
            // Riley is found by name on sam's screen, so this reads the copy sam receives, not
            // riley's own.
            dynamic seen = Seen(sam, "riley");
            float startX = seen.transform.position.x;
            riley.Do("mouse 100 360");
            game.Run(90);
            // With the pointer at x 100, riley must move more than 8 units left as sam sees it,
            // stay within 2 units of the server, and have its Body child turned 85 to 95 degrees
            // about z.
            Assert.True(startX - seen.transform.position.x > 8f, "riley moved left on sam's screen");
            Assert.InRange(Game.Distance(seen.transform.position, game.OnServer("riley").transform.position), 0f, 2f);
            Assert.InRange(seen.transform.Find("Body").eulerAngles.z, 85f, 95f);
        }

        [Fact]
        public void PlayersThatTouchBounceApart()
        {
            var riley = game.Join("riley");
            var sam = game.Join("sam");
            foreach (var client in new[] { riley, sam })
                Game.Component(client, Game.Local(client), "PlayerRelated.Control.PlayerInput").SetFreeze(true);
            game.Run(30);
            dynamic server = game.OnServer("riley"), other = game.OnServer("sam");
            game.Jump(server, game.Vector(0f, 0f));
            game.Jump(other, game.Vector(0.5f, 0f));
            game.Run(60);
            // After 60 frames the pair must be 3 to 6 units apart on the server, and the same gap
            // must show on sam's screen between its own player and riley's copy.
            Assert.InRange(Game.Distance(server.transform.position, other.transform.position), 3f, 6f);
            Assert.InRange(Game.Distance(Game.Local(sam).transform.position, Seen(sam, "riley").transform.position), 3f, 6f);
        }

        [Fact]
        public void InputIsSentWhenItChangesAtMostEveryIntervalAndFreezeHoldsItAtZero()
        {
            var client = game.Join("riley");
            dynamic mine = Game.Local(client);
            dynamic history = Game.Component(client, mine, "PlayerRelated.Control.MovementInputHistory");
            dynamic input = Game.Component(client, mine, "PlayerRelated.Control.PlayerInput");
            // Starting at x = -20 with the pointer at the right edge makes the player move and the
            // input change during the next 60 frames.
            game.Jump(game.OnServer("riley"), game.Vector(-20f, 0f));
            client.Do("mouse 1280 360");
            game.Run(60);
            input.SetFreeze(true);
            game.Run(60);
            // The latest recorded input id is kept; no new entry may be recorded while frozen,
            // even when the pointer moves.
            uint frozen = history.Latest.id;
            // Freeze must zero the recorded input vector and also reach the server, whose current
            // input must drop below 0.01.
            Assert.Equal(0f, (float)history.Latest.inputVector.magnitude);
            Assert.InRange((float)game.OnServer("riley", "PlayerRelated.Control.PlayerMovement").CurrentInput.magnitude, 0f, 0.01f);
            client.Do("mouse 0 0");
            game.Run(30);
            Assert.Equal(frozen, (uint)history.Latest.id);
            input.SetFreeze(false);
            game.Run(30);
            Assert.True(history.Latest.id > frozen);
            // Skip(1).Zip pairs each time with its predecessor; every gap must be at least 0.099,
            // e.g. times 0.1, 0.2, 0.35 give gaps 0.1 and 0.15.
            var times = ((Array)history.GetToLatest(1u)).Cast<dynamic>().Select(i => (float)i.time).ToArray();
            Assert.All(times.Skip(1).Zip(times, (b, a) => b - a), gap => Assert.True(gap >= 0.099f));

            var guns = Game.Component(client, mine, "Weapons.GunManager");
            // Holding the left mouse button for 2 frames must set the gun manager's private firing
            // flag, and releasing it must clear the flag.
            client.Do("hold Mouse0");
            game.Run(2);
            Assert.True(World.Field(guns, "firing"));
            client.Do("release Mouse0");
            game.Run(2);
            Assert.False(World.Field(guns, "firing"));
        }
    }
}
