// Stand-in for the game's server, written from the game's calls.
using System;
using System.Threading;

namespace GameServer
{
    /// <summary>`dotnet run --project stubs/GameServer -- --port N [--min-version N] [--math-dir DIR] [--state FILE] [--voting] [--end-voting-after SECONDS]`</summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var server = new Server();
            var port = server.Options(args);

            var quit = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => quit.Set();
            Console.WriteLine("GameServer listening on http://127.0.0.1:" + server.Start(port) + "/");
            quit.Wait();
            server.Stop();
        }
    }
}
