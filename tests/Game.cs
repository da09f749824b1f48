using System;
using System.Collections.Generic;
using System.Linq;
using GameWeb;

namespace Tests
{
    /// <summary> A dedicated server, the matchmaker stand-in that points at it, and release clients that find it. </summary>
    public sealed class Game : IDisposable
    {
        public readonly int Port = World.FreePort();
        public readonly World Server;
        public readonly List<World> Clients = new List<World>();
        private readonly int webPort = World.FreePort();
        private readonly WebServer web;

        public Game()
        {
            web = WebServer.Start(webPort, "127.0.0.1", Port);
            Server = World.Server(Port);
        }

        public World[] Worlds { get { return new[] { Server }.Concat(Clients).ToArray(); } }

        /// <summary>Starts a client, types the name and presses the button (a player past the tutorial unless ownPrefs); returns once its player is its local player.</summary>
        public World Join(string name, bool ownPrefs = false, string button = "PlayButton")
        {
            var client = World.Client("--web", "127.0.0.1:" + webPort);
            Clients.Add(client);
            client.Frame();
            if (!ownPrefs) client.Call("UnityEngine.PlayerPrefs", "SetInt", "done-tutorial", 1);
            client.Do("type Name " + name);
            client.Do("click " + button);
            RunUntil(() => client.Static("Assets.Scripts.GameManager", "LocalPlayer") != null, "join of " + name);
            return client;
        }

        public void RunUntil(Func<bool> condition, string what, float timeout = 10f)
        {
            World.RunUntil(condition, what, timeout, Worlds);
        }

        public void Run(int frames)
        {
            World.Run(frames, Worlds);
        }

        /// <summary>The server's PlayerManagers (GameManager.m_Players).</summary>
        public IEnumerable<dynamic> Players()
        {
            foreach (var player in (System.Collections.IEnumerable)Server.Static("Assets.Scripts.GameManager", "m_Players")) yield return player;
        }

        public void Dispose()
        {
            foreach (var client in Clients) client.Dispose();
            Server.Dispose();
            web.Dispose();
        }
    }
}
