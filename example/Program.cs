// The start: the host's part of the program (Unity is not here). `server` and `client`
// build their scene in code and run the frames; the client reads the device commands
// (click, type, key, hold, release, mouse, wait, ui, quit) from standard input.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine.Host;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0 || !Host.Start(args))
            {
                Console.Error.WriteLine("usage: example server [--port N] | client [--web HOST:PORT]");
                return 2;
            }
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                if (args[0] == "client") lines.Add("quit");
            }) { IsBackground = true }.Start();
            Engine.RunUntilQuit(1f / 60f, () =>
            {
                while (lines.TryTake(out var line))
                {
                    var output = Host.Command(line);
                    if (!string.IsNullOrEmpty(output)) Console.WriteLine(output);
                    if (Engine.QuitRequested) break;
                }
            });
            return 0;
        }
    }
}
