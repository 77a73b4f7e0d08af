// Starts the stand-in for the game's web server on 127.0.0.1, at the port of GAME_SERVER (or the first argument).
using System;
using System.Threading;

namespace AccountServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER") ?? "127.0.0.1:8080";
            var server = new Server().Start(int.Parse(address.Substring(address.LastIndexOf(':') + 1)));
            Console.WriteLine("account server listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
