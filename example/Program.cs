// The start: the host's part for the game in src/ (starts the server stand-in, builds the scenes, runs the frames, reads the player's commands).
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace Example
{
	public static class Host
	{
		/// <summary>GAME_DATA_DIR defaults to a folder of the start's own; unless GAME_HOSTS is set, starts the game server stand-in
		/// on a free loopback port and points the hosts the code names at it. Returns the server it started, or null.</summary>
		public static GameServer.Server Setup()
		{
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_DATA_DIR")))
				Environment.SetEnvironmentVariable("GAME_DATA_DIR",
					Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "TapTycoon"));
			if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_HOSTS"))) return null;
			var server = new GameServer.Server();
			var url = "http://127.0.0.1:" + server.Start(0);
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
