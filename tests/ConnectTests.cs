using System;
using GameWeb;
using Xunit;

namespace Tests
{
    /// <summary> A client finds the server through the matchmaker stand-in (GameWeb), or fails to connect, or picks it from the debug server list. </summary>
    public class ConnectTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets fresh ports
        /// and its own web server.
        /// </summary>
        private readonly int port = World.FreePort();
        private readonly int webPort = World.FreePort();
        private readonly WebServer web;
        private World server, client;

        public ConnectTests()
        {
            // The web server is told the game port before any game server exists, so the no-server
            // test finds nothing listening there.
            web = WebServer.Start(webPort, "127.0.0.1", port, "dev:secret");
        }

        public void Dispose()
        {
            client?.Dispose();
            server?.Dispose();
            web.Dispose();
            // Environment variables are process-wide, so clearing this keeps a debug build from
            // leaking into the next test run in the same process.
            Environment.SetEnvironmentVariable("UNITY_DEBUG_BUILD", null);
        }

        /// <summary>Starts the server and a debug-build client, whose menu joins by a typed address or from a server list.</summary>
        private void StartDebug()
        {
            // Set before the worlds are created, so the server and client built just after it see
            // the variable.
            Environment.SetEnvironmentVariable("UNITY_DEBUG_BUILD", "1");
            server = World.Server(port);
            client = World.Client();
            // One frame lets the client start before the test drives its menu.
            client.Frame();
        }

        [Fact]
        public void ReleaseClientConnectsThroughTheMatchmaker()
        {
            server = World.Server(port);
            client = World.Client("--web", "127.0.0.1:" + webPort);
            World.RunUntil(() => Game.VersionPassed(client), "connect through the matchmaker", 30f, server, client);
            // A successful connection must not leave any popup on screen.
            Assert.DoesNotContain("PopupText", client.Ui());
        }

        [Fact]
        public void WithNoServerTheUnableToConnectPopupShowsAfterTheTimeout()
        {
            client = World.Client("--web", "127.0.0.1:" + webPort);
            // 540 frames with no popup show that the failure is not reported before the timeout.
            // Only after that does the wait for the popup begin.
            World.Run(540, client);
            Assert.DoesNotContain("PopupText", client.Ui());
            World.RunUntil(() => client.Ui().Contains("PopupText: Unable to connect to server! You may need to update the game"), "unable to connect popup", 30f, client);
            Assert.False(Game.VersionPassed(client));
        }

        [Fact]
        public void DebugJoinByTypedAddressPlaysAndShowsNoPopupAfterTheTimeout()
        {
            StartDebug();
            client.Call("UnityEngine.PlayerPrefs", "SetInt", "done-tutorial", 1);
            // Do returns an empty string when the UI action succeeded, and every Assert.Equal("",
            // ...) in these tests relies on that.
            Assert.Equal("", client.Do("type Address 127.0.0.1:" + port));
            Assert.Equal("", client.Do("click JoinButton"));
            World.RunUntil(() => Game.VersionPassed(client), "connect to the typed address", 30f, server, client);
            Assert.Equal("", client.Do("type Name riley"));
            Assert.Equal("", client.Do("click PlayButton"));
            World.RunUntil(() => Game.Local(client) != null, "join of riley", 30f, server, client);
            float connected = client.Static("UnityEngine.Time", "time");
            // Waits until the game clock is more than 11 seconds past the join, beyond the connect
            // timeout. This checks that a popup does not appear late once the client is connected.
            World.RunUntil(() => client.Static("UnityEngine.Time", "time") > connected + 11f, "the connect timeout past", 60f, server, client);
            Assert.DoesNotContain("PopupText", client.Ui());
        }

        [Fact]
        public void DebugServerListConnectsToTheSelectedListing()
        {
            StartDebug();
            var address = "http://127.0.0.1:" + webPort + "/servers";
            Assert.Equal("", client.Do("type ServerList " + address));
            Assert.Equal("", client.Do("type Username dev"));
            Assert.Equal("", client.Do("type Password secret"));
            Assert.Equal("", client.Do("click SearchButton"));
            World.RunUntil(() => client.Ui().Contains("Member(Clone): " + address), "server listing", 30f, client);
            // The listing shows both the list address and the server's port as members.
            Assert.Contains("Member(Clone): " + port, client.Ui());
            client.Frame();
            // After one more frame nothing is selected yet. Clicking the listing marks it
            // "Selected: *", and only then is Connect pressed.
            Assert.DoesNotContain("Selected:", client.Ui());
            Assert.Equal("", client.Do("click Listing(Clone)"));
            Assert.Contains("Selected: *", client.Ui());
            Assert.Equal("", client.Do("click ConnectButton"));
            World.RunUntil(() => Game.VersionPassed(client), "connect to the listing", 30f, server, client);
        }
    }
}
