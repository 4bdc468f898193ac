using System;
using System.IO;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The start's city on a fresh data folder with its own game server stand-in, as a new process starts it;
/// the player's commands run on it, and one the start cannot carry out fails the test.</summary>
public sealed class City : IDisposable
{
	public readonly GameServer.Server Server;
	public readonly string Dir = Path.Combine(Path.GetTempPath(), "city-" + Guid.NewGuid().ToString("N"));
	readonly StringWriter _out = new StringWriter();
	Commands _commands;

	/// <param name="hosts">GAME_HOSTS to use instead of a server of the test's own.</param>
	/// <param name="mathDir">The balance tables the server zips instead of the game's.</param>
	public City(string hosts = null, string mathDir = null)
	{
		NewProcess.Start();
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", Dir);
		Environment.SetEnvironmentVariable("GAME_HOSTS", hosts);
		Server = Host.Setup();
		if (mathDir != null) Server.MathDir = mathDir;
		Scenes.Register();
		Start();
	}

	public static Storage.Data Save => Game.Storage.SaveData;

	public static T Find<T>(string name) => Commands.Find(name).GetComponent<T>();

	/// <summary>A start as the program does it, in the same folder: the splash, then frames until the city is up
	/// (a new process: the clock runs and waits for the server's time).</summary>
	public void Start()
	{
		CoreExtensions.Pause(false);
		EngineLoop.Reset();
		SceneManager.LoadScene(0);
		_commands = new Commands(_out);
		Assert.True(_commands.Boot());
	}

	/// <summary>The player leaves (the saves are written).</summary>
	public void Quit() => _commands.Quit();

	/// <summary>The player leaves and starts the game again.</summary>
	public void Restart()
	{
		Quit();
		Start();
	}

	/// <summary>Runs the commands.</summary>
	public City Do(params string[] lines)
	{
		Run(lines);
		return this;
	}

	/// <summary>Runs the commands; returns what they printed.</summary>
	public string Run(params string[] lines) => Run(false, lines);

	/// <summary>Runs the commands; returns what they printed (a refusal fails the test unless <paramref name="refusedOk"/>).</summary>
	public string Run(bool refusedOk, params string[] lines)
	{
		_out.GetStringBuilder().Clear();
		foreach (var line in lines) _commands.Run(line);
		var text = _out.ToString();
		if (!refusedOk) Assert.False(text.Contains("[Cannot]"), text);
		return text;
	}

	public string Screen() => Run("screen");

	/// <summary>Signs up on the first-run dialog; unless kept, the tutorial is skipped from the cheat panel.</summary>
	public City SignUp(bool keepTutorial = false)
	{
		Do("type nicknameStep0 Alice", "call InitDialogButton.OnPointerClick", "wait 3");
		return keepTutorial ? this : Cheat("SkipTutoria");
	}

	/// <summary>A handler of the developer cheat panel.</summary>
	public City Cheat(string call) => Do("call PanelManager.ShowPanel \"[P] Cheats\"", "wait 1", "call Cheats." + call, "call PanelManager.CloseAllTester", "wait 1");

	public void Dispose()
	{
		EngineLoop.Reset();
		Server?.Stop();
		Environment.SetEnvironmentVariable("GAME_HOSTS", null);
	}
}
