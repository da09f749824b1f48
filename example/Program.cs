// The start: the host's part of the program (Unity is not here). Builds the scene in code
// and runs the frames.
using System;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.Error.WriteLine("usage: example server|client");
            return 2;
        }
    }
}
