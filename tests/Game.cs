using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameWeb;

namespace Tests
{
    /// <summary> A dedicated server, the matchmaker stand-in that points at it, and release clients that find it. </summary>
    public sealed class Game : IDisposable
    {
        /// <summary>
        /// One port is for the game server and one for the matchmaker web server.
        /// </summary>
        public readonly int Port = World.FreePort();
        public readonly int WebPort = World.FreePort();
        public readonly World Server;
        public readonly List<World> Clients = new List<World>();
        private readonly WebServer web;
        private string prefs;

        public Game()
        {
            web = WebServer.Start(WebPort, "127.0.0.1", Port);
            Server = World.Server(Port);
        }

        /// <summary>
        /// A new array is built on each call, so clients added later are run too. The server comes
        /// first.
        /// </summary>
        public World[] Worlds { get { return new[] { Server }.Concat(Clients).ToArray(); } }

        /// <summary>Starts a release client that asks the matchmaker at that port for its server (the game's at WebPort).</summary>
        public World Client(int webPort)
        {
            var client = World.Client("--web", "127.0.0.1:" + webPort);
            Clients.Add(client);
            return client;
        }

        /// <summary>Starts a client, types the name and presses the button (a player past the tutorial unless ownPrefs); returns once its player is its local player.</summary>
        public World Join(string name, bool ownPrefs = false, string button = "PlayButton")
        {
            var client = Client(WebPort);
            client.Frame();
            Play(client, name, ownPrefs, button);
            return client;
        }

        /// <summary>Joins the player standing still (the pointer on it); when vulnerable, also waits out its spawn invulnerability.</summary>
        public World JoinStill(string name, bool vulnerable = false)
        {
            var client = Join(name);
            // 640 360 puts the pointer on the player, so it doesn't drift.
            client.Do("mouse 640 360");
            if (vulnerable) RunUntilVulnerable(name);
            return client;
        }

        /// <summary>Types the name in the client's menu and presses the button (a player past the tutorial unless ownPrefs); returns once its player is its local player.</summary>
        public void Play(World client, string name, bool ownPrefs = false, string button = "PlayButton")
        {
            // Setting done-tutorial before the click skips the tutorial. With ownPrefs, the client
            // keeps whatever its prefs hold.
            if (!ownPrefs) client.Call("UnityEngine.PlayerPrefs", "SetInt", "done-tutorial", 1);
            client.Do("type Name " + name);
            client.Do("click " + button);
            // This returns only once the client has a local player, or fails after the 30 s
            // timeout.
            RunUntil(() => Local(client) != null, "join of " + name);
        }

        /// <summary>Lets the clients started from now on keep their PlayerPrefs in one file, as a device keeps them from run to run; the file goes with the game.</summary>
        public void KeepPrefs()
        {
            prefs = Path.GetTempFileName();
            // Only clients started after this see the variable, so it must be called before Join.
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_FILE", prefs);
        }

        public void RunUntil(Func<bool> condition, string what, float timeout = 30f)
        {
            // Every world advances together, so server and clients stay in step while waiting.
            World.RunUntil(condition, what, timeout, Worlds);
        }

        public void Run(int frames)
        {
            World.Run(frames, Worlds);
        }

        /// <summary>Runs until the spawn invulnerability of the player of that name is over.</summary>
        public void RunUntilVulnerable(string name)
        {
            var health = OnServer(name, "PlayerRelated.PlayerHealthManager");
            RunUntil(() => !World.Field(health, "invincible"), "invulnerability of " + name + " over");
        }

        /// <summary>Holds the client's fire button until the condition holds, then lets it go.</summary>
        public void FireUntil(World client, Func<bool> condition, string what)
        {
            client.Do("hold Mouse0");
            RunUntil(condition, what);
            client.Do("release Mouse0");
        }

        /// <summary>The server's PlayerManagers (GameManager.m_Players).</summary>
        public IEnumerable<dynamic> Players()
        {
            foreach (var player in (IEnumerable)Server.Static("Assets.Scripts.GameManager", "m_Players")) yield return player;
        }

        /// <summary>The player of that name on the server, or its component of that type (below Assets.Scripts).</summary>
        public dynamic OnServer(string name, string type = null)
        {
            // Single throws when no player or more than one player has the name, so the players of
            // a test need distinct names.
            dynamic player = Players().Single(p => p.m_PlayerName == name).m_Instance;
            return type == null ? player : Component(Server, player, type);
        }

        /// <summary>The component of that type (below Assets.Scripts) of a game object of the world.</summary>
        public static dynamic Component(World world, dynamic player, string type)
        {
            return player.GetComponent(world.Type("Assets.Scripts." + type));
        }

        /// <summary>The client's own player (GameManager.LocalPlayer), null while it has none.</summary>
        public static dynamic Local(World client)
        {
            return client.Static("Assets.Scripts.GameManager", "LocalPlayer");
        }

        /// <summary>The objects of that type in the world.</summary>
        public static dynamic[] Find(World world, string type)
        {
            return ((IEnumerable)world.Call("UnityEngine.Object", "FindObjectsOfType", world.Type(type))).Cast<dynamic>().ToArray();
        }

        /// <summary>A position on the server.</summary>
        public dynamic Vector(float x, float y)
        {
            // z is always 0. The type comes from the server world, so the value fits server
            // methods.
            return Activator.CreateInstance(Server.Type("UnityEngine.Vector3"), x, y, 0f);
        }

        /// <summary>Moves the player there on the server, as a portal does.</summary>
        public void Jump(dynamic player, object to)
        {
            Component(Server, player, "PlayerRelated.Control.PlayerMovement").PortalJumpToPosition((dynamic)to);
        }

        /// <summary>The distance of two positions in the plane.</summary>
        public static float Distance(dynamic a, dynamic b)
        {
            // z is ignored.
            return (float)Math.Sqrt(Math.Pow(a.x - b.x, 2) + Math.Pow(a.y - b.y, 2));
        }

        /// <summary>Whether the client's version check with its server has passed.</summary>
        public static bool VersionPassed(World client)
        {
            return (bool)client.Type("Assets.Scripts.Vallelio.VersionChecker").GetProperty("VersionPassed").GetValue(null);
        }

        public void Dispose()
        {
            // Clients go down before the server, and the server before the matchmaker.
            foreach (var client in Clients) client.Dispose();
            Server.Dispose();
            web.Dispose();
            // Without KeepPrefs there is no file or variable to clear. Otherwise the variable is
            // cleared so that later games don't share the file.
            if (prefs == null) return;
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_FILE", null);
            File.Delete(prefs);
        }
    }
}
