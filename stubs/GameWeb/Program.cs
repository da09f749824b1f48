// Stands in for the game's web servers: runs WebServer until stopped.
using System;
using System.Threading;

namespace GameWeb
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8080;
            string game = "127.0.0.1:7777", auth = null;
            for (var i = 0; i < args.Length; i += 2)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                if (args[i] == "--port" && int.TryParse(value, out port)) continue;
                if (args[i] == "--game" && value != null && value.Contains(':')) game = value;
                else if (args[i] == "--auth" && value != null) auth = value;
                else
                {
                    Console.Error.WriteLine("usage: GameWeb [--port 8080] [--game HOST:PORT] [--auth USER:PASSWORD]");
                    return 2;
                }
            }
            var parts = game.Split(':');
            using (WebServer.Start(port, parts[0], int.Parse(parts[1]), auth))
            {
                Console.WriteLine("GameWeb on http://127.0.0.1:" + port + "/ (matchmakers, server, servers, iaps, bundles) for the game server " + game);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
