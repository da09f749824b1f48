/*
 * Starts a dedicated server world on a free port for each test and joins one client world to it
 * through the menu. Both worlds then run until the client's UI shows the expected result. The
 * client's version and debug mode come from environment variables set just before it is created;
 * Dispose clears them so they do not reach the next test.
 */
using System;
using Xunit;

namespace Tests
{
    /// <summary> A dedicated server and clients, each in its own world, over loopback. </summary>
    public class NetworkTests : IDisposable
    {
        private readonly int port = World.FreePort();
        private readonly World server;
        private World client;

        public NetworkTests()
        {
            server = World.Server(port);
        }

        public void Dispose()
        {
            client?.Dispose();
            server.Dispose();
            Environment.SetEnvironmentVariable("UNITY_APP_VERSION", null);
            Environment.SetEnvironmentVariable("UNITY_DEBUG_BUILD", null);
        }

        private void Join(string version)
        {
            // Set before World.Client so the new client picks them up when it starts.
            Environment.SetEnvironmentVariable("UNITY_APP_VERSION", version);
            Environment.SetEnvironmentVariable("UNITY_DEBUG_BUILD", "1");
            client = World.Client();
            // One frame runs first so the menu exists before its Address field is typed into; an
            // empty answer from Do is taken as success.
            client.Frame();
            Assert.Equal("", client.Do("type Address 127.0.0.1:" + port));
            Assert.Equal("", client.Do("click JoinButton"));
        }

        [Fact]
        public void OtherMajorVersionShowsTheUpdatePopup()
        {
            Join("2.0");
            // A 2.0 client must get the update popup and must not pass the version check.
            World.RunUntil(() => client.Ui().Contains("PopupText: A new version"), "update popup", 30f, server, client);
            Assert.False(Game.VersionPassed(client));
        }

        [Fact]
        public void ServerAnswersTheTypedNameWithItsTags()
        {
            Join("1.0");
            World.RunUntil(() => Game.VersionPassed(client), "connect", 30f, server, client);
            client.Do("type Name riley");
            // Each newly typed name must bring a fresh answer: riley's tags first, then the Rando
            // tag for an unknown name.
            World.RunUntil(() => client.Ui().Contains("Tags: {Developer, DoubleJump}"), "riley's tags", 30f, server, client);
            client.Do("type Name bob");
            World.RunUntil(() => client.Ui().Contains("Tags: {Rando}"), "a rando's tags", 30f, server, client);
        }
    }
}
