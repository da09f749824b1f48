/*
 * Exercises the server's management HTTP API and related operations through a Game whose worlds
 * advance only when the test runs frames. Each request is therefore started asynchronously and
 * completed by running frames until its task finishes. Get wraps that loop and checks the status
 * code, and Status parses get-status as JSON. MenuClient connects a debug client that never spawns
 * a player, and Connections counts the live connections the server keeps. Tests change settings
 * over HTTP, then run frames until the server and clients show the effect in their UI, statics or
 * scene objects.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary> The server's operations: the management web API, announcements, shutdown, ping, keep-alive, frame rate, Graphite. </summary>
    public class OperationsTests : IDisposable
    {
        private readonly Game game = new Game();
        private readonly HttpClient http = new HttpClient();

        public void Dispose()
        {
            http.Dispose();
            game.Dispose();
        }

        private string Url(string path)
        {
            // The management API listens on loopback at the game port plus ManagementPortDelta.
            return "http://127.0.0.1:" + (game.Port + Example.Operations.ManagementPortDelta) + "/" + path;
        }

        /// <summary>Asks the management web API, running the worlds' frames (the answer is made in one) until it comes.</summary>
        private string Get(string path, HttpStatusCode status = HttpStatusCode.OK)
        {
            game.Run(1);
            var response = http.GetAsync(Url(path));
            // Blocking on the task would stall, because the answer is produced only while frames
            // run; RunUntil advances the worlds until the task completes and names the path if it
            // times out.
            game.RunUntil(() => response.IsCompleted, path);
            Assert.Equal(status, response.Result.StatusCode);
            return response.Result.Content.ReadAsStringAsync().Result;
        }

        private JsonElement Status()
        {
            return JsonDocument.Parse(Get("get-status")).RootElement;
        }

        /// <summary>A debug-build client that connects by address and stays in its menu (no player); returns once the server spawned its scene objects there.</summary>
        private World MenuClient()
        {
            // The variable is set only around World.Client, so this client starts in debug mode
            // and worlds created later start without it.
            Environment.SetEnvironmentVariable("UNITY_DEBUG_BUILD", "1");
            var client = World.Client();
            Environment.SetEnvironmentVariable("UNITY_DEBUG_BUILD", null);
            // Adding it to game.Clients makes game.Run and game.RunUntil advance this client too.
            game.Clients.Add(client);
            client.Frame();
            client.Do("type Address 127.0.0.1:" + game.Port);
            client.Do("click JoinButton");
            // The LevelSize object appearing in the client's scene marks that the server has
            // spawned its scene objects there.
            game.RunUntil(() => client.Call("UnityEngine.GameObject", "Find", "LevelSize") != null, "menu client online");
            return client;
        }

        /// <summary>The connections the server keeps: one it dropped (its address cleared) is reported gone only in its next frame.</summary>
        private int Connections()
        {
            // Null slots and dropped connections with a cleared address are not counted, e.g.
            // slots [null, menu client, dropped] give 1.
            return ((IEnumerable)game.Server.Static("UnityEngine.Networking.NetworkServer", "connections")).Cast<dynamic>().Count(c => c != null && c.address != "");
        }

        private static float WallScale(World world)
        {
            return world.Call("UnityEngine.GameObject", "Find", "Walls").transform.localScale.x;
        }

        [Fact]
        public void PlayerCountAndStatusTellTheServersState()
        {
            // No round trip is measured before a player pings.
            Assert.Equal(0f, Status().GetProperty("rtt").GetSingle());
            game.Join("riley");
            Assert.Equal("1", Get("get-player-count"));
            // An error logged on the server must raise the status's errors figure above zero.
            game.Server.Call("UnityEngine.Debug", "LogError", "a logged error");
            var status = Status();
            Assert.Equal("127.0.0.1", status.GetProperty("ip").GetString());
            Assert.Equal(game.Port, status.GetProperty("gamePort").GetInt32());
            Assert.Equal(1, status.GetProperty("playerCount").GetInt32());
            Assert.Equal(100, status.GetProperty("maxPlayerCount").GetInt32());
            Assert.Equal("1.0", status.GetProperty("version").GetString());
            Assert.InRange(status.GetProperty("ticks").GetSingle(), 0.001f, 0.1f);
            Assert.True(status.GetProperty("errors").GetSingle() > 0f);
        }

        [Fact]
        public void MaxPlayerCountRefusesTheConnectionPastIt()
        {
            // Past UNET's default of 4: the scene's NetworkManager allows an arena's worth.
            Assert.Equal("OK", Get("set-max-player-count?count=5"));
            // Five menu clients fill the limit without spawning any players.
            var first = Enumerable.Range(0, 5).Select(_ => MenuClient()).ToArray();
            // A release client, which its menu connects again after each refusal.
            var bob = game.Client(game.WebPort);
            var connected = false;
            // connected latches once bob is active, so the wait ends only after bob has connected
            // and then been dropped, not before its first connection.
            game.RunUntil(() => (connected |= bob.Static("UnityEngine.Networking.NetworkClient", "active")) && !bob.Static("UnityEngine.Networking.NetworkClient", "active"), "bob refused");
            // The extra 30 frames cover the frame in which a dropped connection still counts.
            game.Run(30);
            Assert.Equal(5, Connections());
            Assert.All(first, client => Assert.True(client.Static("UnityEngine.Networking.NetworkClient", "active")));
            Assert.Equal(5, Status().GetProperty("maxPlayerCount").GetInt32());
            // Once there is room, the refused client joins and plays.
            Assert.Equal("OK", Get("set-max-player-count?count=6"));
            // Raising the limit to 6 lets bob's own reconnect attempts succeed without the test
            // reconnecting it.
            game.RunUntil(() => Connections() == 6 && bob.Call("UnityEngine.GameObject", "Find", "LevelSize") != null, "bob online");
            game.Play(bob, "bob");
        }

        [Fact]
        public void WallSizeScalesTheWallsOnTheServerAndTheClient()
        {
            var client = MenuClient();
            Assert.Equal("OK", Get("set-wall-size?size=2.5"));
            // Both worlds must reach exactly 2.5 on the Walls object's x scale.
            game.RunUntil(() => WallScale(game.Server) == 2.5f && WallScale(client) == 2.5f, "walls at 2.5");
        }

        [Fact]
        public void AnnouncementsShowOnEveryClientInTurnForTheirSeconds()
        {
            var clients = new[] { MenuClient(), MenuClient() };
            Assert.Equal("OK", Get("announcement?text=Welcome%20all&seconds=1"));
            Assert.Equal("OK", Get("announcement?text=Double%20points&seconds=2"));
            // The second announcement must follow the first; 60 frames later the 2-second one must
            // still show on the first client, and then all must clear.
            game.RunUntil(() => clients.All(c => c.Ui().Contains("Announcement: Welcome all")), "first announcement");
            game.RunUntil(() => clients.All(c => c.Ui().Contains("Announcement: Double points")), "second announcement");
            game.Run(60);
            Assert.Contains("Announcement: Double points", clients[0].Ui());
            game.RunUntil(() => clients.All(c => !c.Ui().Contains("Announcement:")), "cleared");
        }

        [Fact]
        public void ShutdownAnnouncesTheTimeLeftThenQuits()
        {
            var client = MenuClient();
            Assert.Equal("OK", Get("shutdown?seconds=15"));
            // A 15-second shutdown must be announced at 15 and at 5, and the quit request must
            // still be unset at the 5-second announcement.
            game.RunUntil(() => client.Ui().Contains("Announcement: Server shutting down in 15!"), "15 seconds left");
            game.RunUntil(() => client.Ui().Contains("Announcement: Server shutting down in 5!"), "5 seconds left");
            Assert.False(game.Server.Static("UnityEngine.Host.Engine", "QuitRequested"));
            game.RunUntil(() => game.Server.Static("UnityEngine.Host.Engine", "QuitRequested"), "quit");
            Assert.True(game.Server.Static("Assets.Scripts.Developer.RequestProcessors.ShutdownProcessor", "shuttingDown"));
        }

        [Fact]
        public void BadParametersAndUnknownPathsAreAnswered()
        {
            // Missing and unparsable values share one answer with status 200; none of these calls
            // may quit the server or change the default limit of 100.
            Assert.Equal("Invalid message. Must provide number.", Get("set-max-player-count?count=many"));
            Assert.Equal("Invalid message. Must provide number.", Get("set-max-player-count"));
            Assert.Equal("Invalid message. Must provide float.", Get("set-wall-size?size=big"));
            Assert.Equal("Invalid message. Must provide float.", Get("set-wall-size"));
            Assert.Equal("Invalid message. Must provide float.", Get("shutdown?seconds=soon"));
            Assert.Equal("Invalid message. Must provide float.", Get("announcement?text=Hi"));
            Assert.False(game.Server.Static("UnityEngine.Host.Engine", "QuitRequested"));
            Get("no-such-request", HttpStatusCode.NotFound);
            Assert.Equal(100, Status().GetProperty("maxPlayerCount").GetInt32());
        }

        [Fact]
        public void ManagementServerRetriesUntilItsPortIsFree()
        {
            // While the listener holds the port for a frame, the management server cannot bind.
            // Right after the listener stops, requests still fail, and within 310 frames a retry
            // must succeed.
            var blocker = new TcpListener(IPAddress.Loopback, game.Port + Example.Operations.ManagementPortDelta);
            blocker.Start();
            game.Run(1);
            blocker.Stop();
            Assert.ThrowsAny<Exception>(() => http.GetAsync(Url("get-player-count")).Wait());
            game.Run(310);
            Assert.Equal("0", Get("get-player-count"));
        }

        [Fact]
        public void PingShowsTheRoundTripAndThePlayersAndFeedsTheStatus()
        {
            var client = game.Join("riley");
            // The client must show its ping in milliseconds and the player count, and the server's
            // status must report a round trip above zero.
            game.RunUntil(() => Regex.IsMatch(client.Ui(), @"Ping: \d+ ms") && client.Ui().Contains("Players: 1 Players"), "ping display");
            game.RunUntil(() => Status().GetProperty("rtt").GetSingle() > 0f, "round trips in the status");
        }

        [Fact]
        public void KeepAliveKeepsTheMenuClientAndTheSilentConnectionIsKicked()
        {
            var client = MenuClient();
            using (var silent = new TcpClient())
            {
                // The raw socket connects but sends nothing, so only the menu client keeps its
                // connection alive.
                silent.Connect(IPAddress.Loopback, game.Port);
                game.RunUntil(() => Connections() == 2, "silent connection");
                // Over 60 * 12 = 720 frames the silent socket must be dropped while the menu
                // client stays active.
                game.Run(60 * 12);
                Assert.Equal(1, Connections());
                Assert.True(client.Static("UnityEngine.Networking.NetworkClient", "active"));
            }
        }

        [Fact]
        public void ServerAndClientSetTheirFrameRates()
        {
            var client = MenuClient();
            // The server targets 30 frames a second and a client 60.
            Assert.Equal(30, game.Server.Static("UnityEngine.Application", "targetFrameRate"));
            Assert.Equal(60, client.Static("UnityEngine.Application", "targetFrameRate"));
        }

        [Fact]
        public void GraphiteDeliversTheTextOverTcp()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // Send runs before the accept, and ReadToEnd returns only when the sender closes,
                // so the text must arrive complete on a closed connection within the 5-second
                // wait.
                Assets.Scripts.Vallelio.Graphite.Send("game.players 3 1500000000\n", "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                var accept = listener.AcceptTcpClientAsync();
                Assert.True(accept.Wait(5000));
                using (var reader = new StreamReader(accept.Result.GetStream()))
                    Assert.Equal("game.players 3 1500000000\n", reader.ReadToEnd());
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
