// Stands in for Unity's UNET weaver: the command line that Assembly-CSharp.csproj runs on its compiled assembly after each build.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityWeaver
{
    /// <summary>
    /// <c>dotnet Weaver.dll &lt;Assembly-CSharp.dll&gt; &lt;reference dir&gt; [&lt;reference dir&gt; ...]</c>
    /// rewrites the assembly in place (and its .pdb beside it, when there is one). The directories are
    /// where UnityEngine.dll (and the other references) are found. Exit code 0: woven, or nothing to do
    /// (already woven, or no [Command]/[ClientRpc]/[TargetRpc] method); 1: an error (printed in MSBuild's
    /// format, so the build shows it).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args[0] == "-h" || args[0] == "--help")
            {
                Console.Error.WriteLine("usage: Weaver <assembly.dll> [<reference dir> ...]");
                return args.Length < 1 ? 2 : 0;
            }

            string assembly = Clean(args[0]);
            var dirs = new List<string>();
            for (int i = 1; i < args.Length; i++)
            {
                string dir = Clean(args[i]);
                if (dir.Length == 0) continue;
                dir = Path.GetFullPath(dir);
                if (!dirs.Contains(dir)) dirs.Add(dir);
            }

            try
            {
                return UNetWeaver.Run(assembly, dirs, Console.Out) ? 0 : 1;
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(UNetWeaver.Tool + " : error UNW0000: weaving " + assembly + " failed: " + e);
                return 1;
            }
        }

        // A directory passed as "C:\dir\" arrives with a trailing quote on Windows (the build passes "dir/." to avoid it).
        private static string Clean(string arg)
        {
            string s = arg.Trim().Trim('"');
            while (s.Length > 1 && (s.EndsWith("/") || s.EndsWith("\\"))) s = s.Substring(0, s.Length - 1);
            return s;
        }
    }
}
