using System;
using System.IO;
using System.Linq;
using Example;
using Security;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The start's own scenes with a game server stand-in and a fresh data folder; commands as the player gives them.</summary>
sealed class Play : IDisposable
{
	public readonly GameServer.Server Server;
	public readonly string Dir = Path.Combine(Path.GetTempPath(), "play-" + Guid.NewGuid().ToString("N"));
	readonly StringWriter _out = new StringWriter();
	Commands _cmd;

	/// <param name="hosts">GAME_HOSTS to use instead of a server of the test's own.</param>
	public Play(string hosts = null, string mathDir = null)
	{
		NewProcess.Start();
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", Dir);
		Environment.SetEnvironmentVariable("GAME_HOSTS", hosts);
		Server = Host.Setup();
		if (mathDir != null) Server.MathDir = mathDir;
		Scenes.Register();
		Start();
	}

	/// <summary>A new start in the same folder, as after a quit (a new process: the game clock is not paused).</summary>
	public void Start()
	{
		EngineLoop.Reset();
		CoreExtensions.Pause(false);
		SceneManager.LoadScene(0);
		_cmd = new Commands(_out);
		Assert.True(_cmd.Boot());
	}

	/// <summary>Signs up on the first-run dialog; unless kept, the tutorial is skipped from the cheat panel.</summary>
	public Play SignUp(bool keepTutorial = false)
	{
		Do("type nicknameStep0 Alice", "call InitDialogButton.OnPointerClick", "wait 3");
		return keepTutorial ? this : Cheat("SkipTutoria");
	}

	/// <summary>A handler of the developer cheat panel.</summary>
	public Play Cheat(string call) => Do("call PanelManager.ShowPanel \"[P] Cheats\"", "wait 1", "call Cheats." + call, "call PanelManager.CloseAllTester", "wait 1");

	/// <summary>Runs the commands; one the start cannot carry out fails the test.</summary>
	public Play Do(params string[] lines)
	{
		foreach (var line in lines)
		{
			_out.GetStringBuilder().Clear();
			_cmd.Run(line);
			Assert.DoesNotContain("[Cannot]", _out.ToString());
		}
		return this;
	}

	public void Quit() => _cmd.Quit();

	public string Screen() => Do("screen")._out.ToString();

	public static Storage.Data Save => Game.Storage.SaveData;

	public static T Find<T>(string name) => Commands.Find(name).GetComponent<T>();

	public void Dispose()
	{
		EngineLoop.Reset();
		typeof(RemoteParametersOverride).GetProperty("Active").GetSetMethod(true).Invoke(null, new object[] { false });
		CoreExtensions.TimeIsCorrected = null;
		CoreExtensions.Pause(false);
		Server?.Stop();
		Environment.SetEnvironmentVariable("GAME_HOSTS", null);
	}
}

/// <summary>J20-J25: save and load, settings, language, statistics and restore, resurrection, balance parameters.</summary>
public class ProgressTests
{
	const string Resurrect = "call powerButton.OnPointerClick";

	/// <summary>The server's balance tables with one value of params.json changed.</summary>
	static string Math(string from, string to)
	{
		var math = Directory.CreateTempSubdirectory("math-").FullName;
		foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "json")))
			File.Copy(f, Path.Combine(math, Path.GetFileName(f)));
		var parameters = Path.Combine(math, "params.json");
		Assert.Contains(from, File.ReadAllText(parameters));
		File.WriteAllText(parameters, File.ReadAllText(parameters).Replace(from, to));
		return math;
	}
	static readonly string[] Council = { "call coucilButton.set_isOn true", "wait 3", "call resurrectionButton.OnPointerClick", "wait 1" };

	[Fact]
	public void J20_AQuitAndANewStartKeepTheProgressAndAHandChangedSaveIsRefused()
	{
		using var p = new Play();
		p.SignUp().Cheat("SetBalance 30000000000000").Do(Council).Do(Resurrect, "wait 12", "call ChestController.OnTap").Cheat("SetBalance 5000000")
			.Do("call buyButton.OnPointerClick", "call buyButton.OnPointerClick", "wait 1");
		p.Do("call tapUpgradesButton.set_isOn true", "wait 1", "call \"[B] Buy\".OnPointerClick", "wait 1");
		string Progress() => string.Join(";", Play.Save.Balance, Play.Save.Capital, Play.Save.TapLevel, Play.Save.Crystals, Play.Save.Power,
			Play.Save.Statistics.GameRestartCount, Play.Save.Statistics.TutorialStep, string.Join(",", Play.Save.AvailableTechCards),
			string.Join(",", Play.Save.BuildingStates.Select(b => b.Key + b.Value.BuildingLevel + string.Join("", b.Value.PriceUpgradeLevel))));
		var before = Progress();
		p.Quit();
		p.Start();
		Assert.Equal(before, Progress());
		Assert.Contains("StatsView/capitalCur: $5.00M", p.Screen());
		Assert.Equal(2, Game.Instance.BuildingInfos[0].Level);
		Assert.Equal(2u, Play.Save.TapLevel);
		Assert.Equal(2, Play.Save.AvailableTechCards.Count);

		p.Quit();
		var json = File.ReadAllBytes(Storage.Path).Decrypt();
		Assert.Contains("\"q\":31,", json);
		File.WriteAllBytes(Storage.Path, json.Replace("\"q\":31,", "\"q\":99999,").Encrypt());
		string log = "";
		Application.LogCallback hook = (c, s, t) => log += c;
		Application.logMessageReceived += hook;
		p.Start();
		Application.logMessageReceived -= hook;
		Assert.Contains("signature is invalid", log);
		Assert.Equal(25u, Play.Save.Crystals);
		Assert.Equal(0, Play.Save.Statistics.GameRestartCount);
	}

	[Fact]
	public void SavesOfOlderFormatsPassTheSignatureCheckAndChangedOnesDoNot()
	{
		using var p = new Play();
		Play.Save.Power = 7;
		Play.Save.PowerLast = 3;
		foreach (var version in new[] { 5, 20, 29 })
		{
			var json = CustomSerialization.Writer.Write(Play.Save, version);
			var sig = Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(json + ServerApi.Salt)));
			var data = CustomSerialization.Writer.Read(json.TrimEnd('}') + ",\"Sig\":\"" + sig + "\"}");
			Assert.Equal(7u, data.Power);
			Assert.Equal(version >= 6 ? 3u : 0u, data.PowerLast);
			Assert.True(Game.Storage.CheckLoadedJson(data, out _));
			data.Sig = sig;
			data.Crystals++;
			Assert.False(Game.Storage.CheckLoadedJson(data, out _));
		}
		Assert.False(Game.Storage.CheckLoadedJson(new Storage.Data(), out _));
	}

	[Fact]
	public void J21_SettingsAreKeptAndDeleteProfileAsksThenResets()
	{
		using var p = new Play();
		p.SignUp().Do("call PanelManager.ShowPanel \"[P] Settings\"", "wait 1",
			"call SettingsPanel.SoundPressed", "call SettingsPanel.MusicPressed", "call SettingsPanel.NotifPressed", "call SettingsPanel.InvestorPressed");
		var screen = p.Screen();
		Assert.Contains("soundText: Sound off", screen);
		Assert.Contains("investorText: Investor off", screen);
		Assert.Equal(0f, AudioListener.volume);
		p.Quit();
		p.Start();
		Assert.True(Play.Save.IsSoundMuted && !Play.Save.IsMusicMuted && Play.Save.IsNotifDisabled && Play.Save.IsInvestorDisabled);

		p.Cheat("SetBalance 777000").Do("call PanelManager.ShowPanel \"[P] Settings\"", "wait 1", "call SettingsPanel.DeleteProfile",
			"call MessageBoxSecretary.Close 1", "wait 1");
		Assert.Equal("777000", Play.Save.Capital.ToString());
		p.Do("call SettingsPanel.DeleteProfile", "call MessageBoxSecretary.Close 2", "wait 2");
		Assert.Equal("10000", Play.Save.Capital.ToString());
		Assert.Null(p.Server.Profiles.Single(x => x.Name == "Alice").Progress);
		Assert.Equal(1, Play.Save.Statistics.TutorialStep);
	}

	[Fact]
	public void J22_LanguageCyclesRuEnZhAndIsKept()
	{
		using var p = new Play();
		p.SignUp().Do("call PanelManager.ShowPanel \"[P] Settings\"", "wait 1");
		var codes = new[] { "zh", "ru", "en", "zh" }.Select(c =>
		{
			p.Do("call ChangeUiLanguage.Click");
			Assert.Equal(Game.LngsFlags[Game.Lngs.IndexOf(c)], Play.Find<ChangeUiLanguage>("ChangeUiLanguage").GetComponentInChildren<Image>().sprite.name);
			return Play.Save.LanguageCode;
		}).ToArray();
		Assert.Equal(new[] { "zh", "ru", "en", "zh" }, codes);
		Assert.Contains("soundText: Sound on", p.Screen());
		p.Quit();
		p.Start();
		Assert.Equal("zh", I2.Loc.LocalizationManager.CurrentLanguageCode);
		Assert.Equal("zh", Play.Save.LanguageCode);
	}

	[Fact]
	public void J23_StatisticsShowTheCountersAndRestoreAppliesThePickedCopy()
	{
		using var p = new Play();
		p.SignUp().Do("tap", "wait 1", "tap", "wait 1");
		p.Quit();
		p.Start();
		p.Cheat("SetBalance 777000").Do("call PanelManager.ShowPanel \"[P] Statistics\"", "wait 1");
		var screen = p.Screen();
		Assert.Contains("StatisticsView/tapCount: 2", screen);
		Assert.Contains("StatisticsView/resurrections: 0", screen);
		Assert.Contains("StatisticsView/time: 0.0 h", screen);

		p.Do("call StatisticsView.RestoreProgress", "wait 2", "call local.set_isOn true", "call OK.OnPointerClick");
		Assert.Contains("Keep the progress on this device (level 0)?", p.Screen());
		p.Do("call MessageBoxSecretary.Close 2", "call remote.set_isOn true", "call OK.OnPointerClick", "call MessageBoxSecretary.Close 1", "wait 2");
		Assert.Equal("10002", Play.Save.Capital.ToString());
		Assert.Contains("POST /v1/profile/restore", string.Join(";", p.Server.Requests.Where(r => r.Contains("restore"))));
	}

	[Fact]
	public void ProgressAlertGivesNoChoiceWhenTheServerHasMoreRestarts()
	{
		using var p = new Play();
		p.SignUp();
		var remote = CustomSerialization.Writer.Read(CustomSerialization.Writer.Write(Play.Save));
		remote.Statistics.GameRestartCount = 3;
		remote.Capital = new BigNumber.FastBigNumber(42);
		Game.Instance.ProgressAlert.Show(remote);
		p.Do("wait 1", "call OK.OnPointerClick", "wait 2");
		Assert.DoesNotContain("MessageBoxSecretary", p.Screen());
		Assert.Equal(3, Play.Save.Statistics.GameRestartCount);
		Assert.Equal("42", Play.Save.Capital.ToString());
	}

	[Fact]
	public void J24_ResurrectionGivesPowerResetsMoneyCountsARestartAndUploads()
	{
		using var p = new Play();
		p.SignUp().Do("call buyButton.OnPointerClick").Cheat("SetBalance 30000000000000").Do(Council);
		Assert.Contains("ConcilRessurection/available/availablePower: 6", p.Screen());
		p.Do(Resurrect, "wait 12");
		Assert.Equal(6u, Play.Save.Power);
		Assert.Equal(31u, Play.Save.Crystals);
		Assert.Equal("0", Play.Save.Balance.ToString());
		Assert.Equal(0, Game.Instance.BuildingInfos[0].Level);
		Assert.Equal(1, Play.Save.Statistics.GameRestartCount);
		var profile = p.Server.Profiles.Single(x => x.Name == "Alice");
		Assert.Equal(1, profile.Level);
		Assert.NotNull(profile.Progress);
		Game.Instance.ConcilRating.CalcPower();
		Assert.Equal("84000000000000", Game.Instance.ConcilRating.Threshold.ToString());
	}

	[Fact]
	public void ResurrectionWithTheSavePurchaseKeepsMoneyAndBuildings()
	{
		using var p = new Play();
		p.SignUp().Do("call buyButton.OnPointerClick").Cheat("SetBalance 30000000000000").Do(Council);
		UnityEngine.Purchasing.UnityPurchasing.TestPaysNextPurchase();
		p.Do("call ConcilRessurection.BuySaveAndResurrection", "wait 15");
		Assert.Equal(1, Play.Save.Statistics.GameRestartCount);
		Assert.Equal(6u, Play.Save.Power);
		Assert.Equal(1, Game.Instance.BuildingInfos[0].Level);
		Assert.True(Play.Save.Balance > 0);
		Assert.False(Play.Save.SaveBuildings);
	}

	[Fact]
	public void J25_TheSplashAppliesTheServersParametersOrTheBundledOnesWhenItIsDown()
	{
		using (var p = new Play(mathDir: Math("\"CommonInfo_InitBalance\": 10000", "\"CommonInfo_InitBalance\": 25000")))
		{
			Assert.True(File.Exists(Path.Combine(p.Dir, "math.zip")));
			Assert.Contains("StatsView/balance: $25.00K", p.Screen());
		}
		using (var p = new Play("api.game-server.example=http://127.0.0.1:9;api.mathhost.example=http://127.0.0.1:9"))
		{
			Assert.False(File.Exists(Path.Combine(p.Dir, "math.zip")));
			Assert.True(RemoteParametersOverride.Active);
			Assert.Contains("StatsView/balance: $10.00K", p.Screen());
		}
	}

	[Fact]
	public void UnreadableParametersAreReplacedByTheBundledOnes()
	{
		using var p = new Play();
		File.WriteAllText(Path.Combine(p.Dir, "params.json"), "{ not json");
		RemoteParametersOverride.LoadParametersIfExist();
		Assert.True(RemoteParametersOverride.Active);
		Assert.Equal(10000, RemoteParametersOverride.Instance.CommonInfo_InitBalance);
	}
}
