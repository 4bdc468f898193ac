// The start: the host's part for the game in src/ (starts the server stand-in, builds the scenes, runs the frames, reads the player's commands).
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace Example
{
	public static class Host
	{
		/// <summary>GAME_DATA_DIR defaults to a folder of the start's own; unless GAME_HOSTS is set, starts the game server stand-in
		/// (its state in GAME_DATA_DIR/server.json, its clock on the game's frames, the switches of its program from GAME_SERVER_ARGS)
		/// on a free loopback port and points the hosts the code names at it. Returns the server it started, or null.</summary>
		public static GameServer.Server Setup()
		{
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_DATA_DIR")))
				Environment.SetEnvironmentVariable("GAME_DATA_DIR",
					Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "TapTycoon"));
			if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_HOSTS"))) return null;
			var dir = Directory.CreateDirectory(Environment.GetEnvironmentVariable("GAME_DATA_DIR")).FullName;
			var server = new GameServer.Server { StateFile = Path.Combine(dir, "server.json") };
			// The server's clock starts at the wall clock and runs with the engine's time, as the game's clock does, so a wait moves
			// both; it goes on when the engine's time starts over. The server reads it on its own threads: one reading at a time.
			var origin = DateTime.UtcNow;
			double passed = 0;
			float last = 0;
			var reading = new object();
			server.Clock = () =>
			{
				lock (reading)
				{
					var t = UnityEngine.Time.realtimeSinceStartup;
					passed += t >= last ? t - last : t;
					last = t;
					return origin.AddSeconds(passed);
				}
			};
			var args = (Environment.GetEnvironmentVariable("GAME_SERVER_ARGS") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
			var url = "http://127.0.0.1:" + server.Start(server.Options(args));
			Environment.SetEnvironmentVariable("GAME_HOSTS", "api.game-server.example=" + url + ";api.mathhost.example=" + url);
			return server;
		}
	}

	static class Program
	{
		static void Main()
		{
			var server = Host.Setup();
			Console.WriteLine("[Start] data: " + Environment.GetEnvironmentVariable("GAME_DATA_DIR") + "; hosts: " + Environment.GetEnvironmentVariable("GAME_HOSTS"));
			Scenes.Register();
			SceneManager.LoadScene(0);
			var commands = new Commands(Console.Out);
			commands.Boot();
			string line;
			while ((line = Console.ReadLine()) != null)
				if (!commands.Run(line)) break;
			if (!commands.Quitted) commands.Quit();
			server?.Stop();
		}
	}
}
