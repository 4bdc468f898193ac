// Stand-in for the game's server, written from the game's calls.
using System;
using System.Threading;

namespace GameServer
{
    /// <summary>`dotnet run --project stubs/GameServer -- --port N [--min-version N] [--math-dir DIR] [--voting] [--end-voting-after SECONDS]`</summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var server = new Server();
            var port = 0;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--min-version": server.MinVersion = int.Parse(args[++i]); break;
                    case "--math-dir": server.MathDir = args[++i]; break;
                    case "--voting": server.StartVoting(); break;
                    case "--end-voting-after": var ms = int.Parse(args[++i]) * 1000; new Thread(() => { Thread.Sleep(ms); server.EndVoting(); }) { IsBackground = true }.Start(); break;
                }
            }

            var quit = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => quit.Set();
            Console.WriteLine("GameServer listening on http://127.0.0.1:" + server.Start(port) + "/");
            quit.Wait();
            server.Stop();
        }
    }
}
