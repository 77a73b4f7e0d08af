// The host's part, which the engine plays in the real game: registers the scene builders, loads the
// first scene, then reads typed commands from standard input, one a line, and runs frames between them.
using System;

namespace GameStart
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = new Host();
            Console.Write(host.Load(args.Length > 0 ? args[0] : "loginScene"));
            string line;
            while (!host.Quit && (line = Console.ReadLine()) != null)
                Console.Write(host.Run(line));
            return 0;
        }
    }
}
