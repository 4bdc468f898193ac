/*
 * Checks that progress survives quits and restarts, that a tampered or damaged save is replaced by
 * the defaults, and covers settings, language, statistics and restore, resurrection and the
 * balance parameters. Tests drive City with command strings and read the results through City.Save
 * and the fake server's profiles and requests. Some tests edit the save or the parameter files on
 * disk between a Quit and a Start. Math and Council are shared setup: Math builds an edited copy
 * of the bundled parameter tables, and Council opens the resurrection panel before Resurrect
 * confirms it.
 */
using System;
using System.IO;
using System.Linq;
using Security;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J20-J25: save and load, settings, language, statistics and restore, resurrection, balance parameters.</summary>
public class ProgressTests
{
	/// <summary>
	/// Confirms the resurrection, so it only works after Council has opened the panel.
	/// </summary>
	const string Resurrect = "call powerButton.OnPointerClick";

	/// <summary>The server's balance tables with one value of params.json changed.</summary>
	static string Math(string from, string to)
	{
		// Each call gets a new temporary folder, so tests never share an edited copy.
		var math = Directory.CreateTempSubdirectory("math-").FullName;
		foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "json")))
			File.Copy(f, Path.Combine(math, Path.GetFileName(f)));
		var parameters = Path.Combine(math, "params.json");
		// The text to replace must be present, so a stale pattern fails here instead of silently
		// leaving the tables unchanged.
		Assert.Contains(from, File.ReadAllText(parameters));
		File.WriteAllText(parameters, File.ReadAllText(parameters).Replace(from, to));
		return math;
	}
	static readonly string[] Council = { "call coucilButton.set_isOn true", "wait 3", "call resurrectionButton.OnPointerClick", "wait 1" };

	[Fact]
	public void J20_AQuitAndANewStartKeepTheProgressAndAHandChangedSaveIsRefused()
	{
		using var p = new City();
		// Builds progress of every kind the fingerprint reads: a resurrection with its chest, two
		// buildings bought, then a tap upgrade.
		p.SignUp().Cheat("SetBalance 30000000000000").Do(Council).Do(Resurrect, "wait 12", "call ChestController.OnTap").Cheat("SetBalance 5000000")
			.Do("call buyButton.OnPointerClick", "call buyButton.OnPointerClick", "wait 1");
		p.Do("call tapUpgradesButton.set_isOn true", "wait 1", "call \"[B] Buy\".OnPointerClick", "wait 1");
		// A fingerprint of the saved progress; equal strings before and after a restart mean
		// nothing was lost.
		string Progress() => string.Join(";", City.Save.Balance, City.Save.Capital, City.Save.TapLevel, City.Save.Crystals, City.Save.Power,
			City.Save.Statistics.GameRestartCount, City.Save.Statistics.TutorialStep, string.Join(",", City.Save.AvailableTechCards),
			string.Join(",", City.Save.BuildingStates.Select(b => b.Key + b.Value.BuildingLevel + string.Join("", b.Value.PriceUpgradeLevel))));
		var before = Progress();
		p.Restart(true);
		Assert.Equal(before, Progress());
		Assert.Contains("StatsView/capitalCur: $5.00M", p.Screen());
		// The server started again knows the player: the profile shows the power it holds.
		Assert.Contains("ProfileView/powerTransferred: Power: 6", p.Run("wait 2", "call PanelManager.ShowPanel \"[P] Profile\"", "wait 1", "screen"));
		Assert.Equal(2, Game.Instance.BuildingInfos[0].Level);
		Assert.Equal(2u, City.Save.TapLevel);
		Assert.Equal(2, City.Save.AvailableTechCards.Count);

		p.Quit();
		// The save is encrypted JSON, and editing a value by hand does not recompute its
		// signature.
		var json = File.ReadAllBytes(Storage.Path).Decrypt();
		Assert.Contains("\"q\":31,", json);
		File.WriteAllBytes(Storage.Path, json.Replace("\"q\":31,", "\"q\":99999,").Encrypt());
		string log = "";
		Application.LogCallback hook = (c, s, t) => log += c;
		Application.logMessageReceived += hook;
		p.Start();
		Application.logMessageReceived -= hook;
		// The edited save fails its signature check, and loading falls back to the defaults: 25
		// crystals and no restarts.
		Assert.Contains("signature is invalid", log);
		Assert.Equal(25u, City.Save.Crystals);
		Assert.Equal(0, City.Save.Statistics.GameRestartCount);

		// One byte changed in each file (it spoils the cipher's padding): the defaults, and saving goes on.
		p.Cheat("SetBalance 777777").Quit();
		foreach (var file in new[] { Storage.Path, Storage.PathServer })
		{
			var bytes = File.ReadAllBytes(file);
			bytes[^17] ^= 0x5a;
			File.WriteAllBytes(file, bytes);
		}
		p.Start();
		// Neither file can be read, so the balance is the default $10.00K; the restart below shows
		// that saving still works.
		Assert.Contains("StatsView/balance: $10.00K", p.Screen());
		p.Cheat("SetBalance 555555").Restart();
		// 555555 shows as $555.55K, with the third decimal cut off rather than rounded.
		Assert.Contains("StatsView/balance: $555.55K", p.Screen());
	}

	[Fact]
	public void ASaveOfAnOlderFormatPassesTheSignatureCheckAndOneWithoutASignatureDoesNot()
	{
		using var p = new City();
		City.Save.Power = 7;
		City.Save.PowerLast = 3;
		// Writes the save with the argument 5, signs it with the private salted hash, and appends
		// that signature as a "Sig" field before the closing brace.
		var json = CustomSerialization.Writer.Write(City.Save, 5);
		var sig = typeof(Storage).GetMethod("GetSaltHash", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { json, false });
		var data = CustomSerialization.Writer.Read(json.TrimEnd('}') + ",\"Sig\":\"" + sig + "\"}");
		// Power comes back as 7 but PowerLast as 0, so this written form does not carry PowerLast.
		Assert.Equal((7u, 0u), (data.Power, data.PowerLast));
		Assert.True(Game.Storage.CheckLoadedJson(data, out _));
		// A fresh Data has no signature and fails the check.
		Assert.False(Game.Storage.CheckLoadedJson(new Storage.Data(), out _));
	}

	[Fact]
	public void J21_SettingsAreKeptAndDeleteProfileAsksThenResets()
	{
		using var p = new City();
		p.SignUp().Do("call PanelManager.ShowPanel \"[P] Settings\"", "wait 1",
			"call SettingsPanel.SoundPressed", "call SettingsPanel.MusicPressed", "call SettingsPanel.NotifPressed", "call SettingsPanel.InvestorPressed");
		var screen = p.Screen();
		Assert.Contains("soundText: Sound off", screen);
		Assert.Contains("investorText: Investor off", screen);
		// Turning the sound off mutes the audio listener at once.
		Assert.Equal(0f, AudioListener.volume);
		p.Quit();
		p.Start();
		// After a quit and a start, the four flags keep the values the presses left.
		Assert.True(City.Save.IsSoundMuted && !City.Save.IsMusicMuted && City.Save.IsNotifDisabled && City.Save.IsInvestorDisabled);

		p.Cheat("SetBalance 777000").Do("call PanelManager.ShowPanel \"[P] Settings\"", "wait 1", "call SettingsPanel.DeleteProfile",
			"call MessageBoxSecretary.Close 1", "wait 1");
		// Button 1 of the confirmation leaves the profile as it was.
		Assert.Equal("777000", City.Save.Capital.ToString());
		// Button 2 deletes: the capital goes back to 10000, the server's progress is cleared and
		// the tutorial returns to step 1.
		p.Do("call SettingsPanel.DeleteProfile", "call MessageBoxSecretary.Close 2", "wait 2");
		Assert.Equal("10000", City.Save.Capital.ToString());
		Assert.Null(p.Server.Profiles.Single(x => x.Name == "Alice").Progress);
		Assert.Equal(1, City.Save.Statistics.TutorialStep);
	}

	[Fact]
	public void J22_LanguageCyclesRuEnZhAndIsKept()
	{
		using var p = new City();
		p.SignUp().Do("call PanelManager.ShowPanel \"[P] Settings\"", "wait 1");
		// The settings' sound line and the HUD's capital title in each language.
		var texts = new[] { ("zh", "soundText: 音效：开", "StatsView/capital: 资本"), ("ru", "soundText: Звук: вкл.", "StatsView/capital: Капитал"),
			("en", "soundText: Sound on", "StatsView/capital: Capital"), ("zh", "soundText: 音效：开", "StatsView/capital: 资本") };
		// Four clicks go zh, ru, en and zh again, so the cycle wraps around.
		foreach (var (c, sound, capital) in texts)
		{
			p.Do("call ChangeUiLanguage.Click");
			// The button's flag sprite follows the language through the same index in Lngs and
			// LngsFlags.
			Assert.Equal(Game.LngsFlags[Game.Lngs.IndexOf(c)], City.Find<ChangeUiLanguage>("ChangeUiLanguage").GetComponentInChildren<Image>().sprite.name);
			Assert.Equal(c, City.Save.LanguageCode);
			Assert.Contains(sound, p.Screen());
			Assert.Contains(capital, p.Screen());
		}
		p.Restart();
		Assert.Equal("zh", I2.Loc.LocalizationManager.CurrentLanguageCode);
		Assert.Equal("zh", City.Save.LanguageCode);
		Assert.Contains("StatsView/capital: 资本", p.Screen());
	}

	[Fact]
	public void J23_StatisticsShowTheCountersAndRestoreAppliesThePickedCopyAlsoInANewFolder()
	{
		// Not declared with using, because it is disposed by hand below and its folder is read
		// afterwards.
		var p = new City();
		p.SignUp().Do("tap", "wait 1", "tap", "wait 1");
		p.Restart(true);
		p.Cheat("SetBalance 777000").Do("call PanelManager.ShowPanel \"[P] Statistics\"", "wait 1");
		var screen = p.Screen();
		// The two taps made before the restart are still counted.
		Assert.Contains("StatisticsView/tapCount: 2", screen);
		Assert.Contains("StatisticsView/resurrections: 0", screen);
		Assert.Contains("StatisticsView/time: 0.0 h", screen);

		string[] restore = { "call StatisticsView.RestoreProgress", "wait 2", "call remote.set_isOn true", "call OK.OnPointerClick", "call MessageBoxSecretary.Close 1", "wait 2" };
		// Picking the local copy asks for confirmation first; button 2 backs out, then
		// restore.Skip(2) picks the remote copy and confirms with button 1.
		p.Do("call StatisticsView.RestoreProgress", "wait 2", "call local.set_isOn true", "call OK.OnPointerClick");
		Assert.Contains("Keep the progress on this device (level 0)?", p.Screen());
		p.Do("call MessageBoxSecretary.Close 2").Do(restore.Skip(2).ToArray());
		// The server's copy, 10002, replaces the cheated capital of 777000.
		Assert.Equal("10002", City.Save.Capital.ToString());
		Assert.Contains("POST /v1/profile/restore", string.Join(";", p.Server.Requests.Where(r => r.Contains("restore"))));

		// Signed in with Facebook, the progress uploaded on leaving comes back in a new folder signed in with the same account.
		string[] facebook = { "call PanelManager.ShowPanel \"[P] Profile\"", "wait 1", "call ProfileView.GetFacebookFriends", "wait 3", "call PanelManager.CloseAll" };
		p.Cheat("SetBalance 777000").Do(facebook).Quit();
		p.Dispose();
		// The second City's server loads the first one's state file, so it knows the account even
		// in a new folder.
		Environment.SetEnvironmentVariable("GAME_SERVER_ARGS", "--state " + Path.Combine(p.Dir, "server.json"));
		using var q = new City();
		q.SignUp().Do(facebook).Do("call PanelManager.ShowPanel \"[P] Statistics\"", "wait 1", restore[0], restore[1]);
		// The alert shows the capital that was uploaded on leaving, and restoring it brings 777000
		// back.
		Assert.Contains("ProgressAlert/remote/text: Capital: <color=#558B0EFF>$777.00K</color>", q.Screen());
		q.Do(restore.Skip(2).ToArray());
		Assert.Equal("777000", City.Save.Capital.ToString());
	}

	[Fact]
	public void ProgressAlertGivesNoChoiceWhenTheServerHasMoreRestarts()
	{
		using var p = new City();
		p.SignUp();
		// A copy made by writing and reading the save, so changing it leaves City.Save alone until
		// the alert applies it.
		var remote = CustomSerialization.Writer.Read(CustomSerialization.Writer.Write(City.Save));
		remote.Statistics.GameRestartCount = 3;
		remote.Capital = new BigNumber.FastBigNumber(42);
		// The server copy has more restarts, so OK applies it without asking.
		Game.Instance.ProgressAlert.Show(remote);
		p.Do("wait 1", "call OK.OnPointerClick", "wait 2");
		Assert.DoesNotContain("MessageBoxSecretary", p.Screen());
		Assert.Equal(3, City.Save.Statistics.GameRestartCount);
		Assert.Equal("42", City.Save.Capital.ToString());
	}

	[Fact]
	public void J24_ResurrectionGivesPowerResetsMoneyCountsARestartAndUploads()
	{
		using var p = new City();
		p.SignUp().Do("call buyButton.OnPointerClick").Do(Council);
		Assert.Contains("ConcilRessurection/main: You need more capital to resurrect.", p.Screen());
		// Run(true, ...) returns output that records the refused call, and no power or restart is
		// counted.
		Assert.Contains("[Cannot] OnPowerPressed on ConcilRessurection", p.Run(true, "call ConcilRessurection.OnPowerPressed", "wait 12"));
		Assert.Equal((0u, 0), (City.Save.Power, City.Save.Statistics.GameRestartCount));

		p.Cheat("SetBalance 30000000000000").Do(Council);
		Assert.Contains("ConcilRessurection/available/availablePower: 6", p.Screen()); // 5 for the first, 1 for the capital at 1.4 times $21T
		p.Do(Resurrect, "wait 12");
		Assert.Equal(6u, City.Save.Power);
		// Resurrection clears the balance and the buildings, and the crystals rise to 31.
		Assert.Equal(31u, City.Save.Crystals);
		Assert.Equal("0", City.Save.Balance.ToString());
		Assert.Equal(0, Game.Instance.BuildingInfos[0].Level);
		Assert.Equal(1, City.Save.Statistics.GameRestartCount);
		var profile = p.Server.Profiles.Single(x => x.Name == "Alice");
		// The upload reaches the server with profile level 1 and the progress attached.
		Assert.Equal(1, profile.Level);
		Assert.NotNull(profile.Progress);
		var screen = p.Run("call PanelManager.ShowPanel \"[P] Profile\"", "wait 1", "screen");
		Assert.Contains("ProfileView/powerTransferred: Power: 6", screen);
		Assert.Contains("ProfileView/lvl: Level: 1", screen);
		p.Cheat("SetBalance 30000000000000").Do(Council);
		Assert.Contains("ConcilRessurection/powerCur: $30.00T / $84.00T", p.Screen()); // $21T, times 2, times 2 restarts
	}

	[Fact]
	public void ResurrectionWithTheSavePurchaseKeepsMoneyAndBuildings()
	{
		using var p = new City();
		p.SignUp().Do("call buyButton.OnPointerClick").Cheat("SetBalance 30000000000000").Do(Council);
		// Makes the store pay for the next purchase, so the save-and-resurrect purchase goes
		// through.
		UnityEngine.Purchasing.UnityPurchasing.TestPaysNextPurchase();
		p.Do("call ConcilRessurection.BuySaveAndResurrection", "wait 15");
		Assert.Equal(1, City.Save.Statistics.GameRestartCount);
		Assert.Equal(6u, City.Save.Power);
		Assert.Equal(1, Game.Instance.BuildingInfos[0].Level);
		Assert.True(City.Save.Balance > 0);
		// The save-buildings flag reads false again after this resurrection.
		Assert.False(City.Save.SaveBuildings);
	}

	[Fact]
	public void J25_TheSplashAppliesTheServersParametersOrTheBundledOnesWhenItIsDown()
	{
		// The server serves tables with the initial balance raised to 25000; the downloaded
		// math.zip and the $25.00K balance show they were applied.
		using (var p = new City(mathDir: Math("\"CommonInfo_InitBalance\": 10000", "\"CommonInfo_InitBalance\": 25000")))
		{
			Assert.True(File.Exists(Path.Combine(p.Dir, "math.zip")));
			Assert.Contains("StatsView/balance: $25.00K", p.Screen());
		}
		// Both hosts point to a local port, so neither request succeeds, as the missing math.zip
		// shows; the bundled tables give $10.00K.
		using (var p = new City("api.game-server.example=http://127.0.0.1:9;api.mathhost.example=http://127.0.0.1:9"))
		{
			Assert.False(File.Exists(Path.Combine(p.Dir, "math.zip")));
			Assert.True(RemoteParametersOverride.Active);
			Assert.Contains("StatsView/balance: $10.00K", p.Screen());
		}
	}

	[Fact]
	public void UnreadableParametersAreReplacedByTheBundledOnes()
	{
		using var p = new City();
		// Puts a params.json that is not valid JSON in the game's folder.
		File.WriteAllText(Path.Combine(p.Dir, "params.json"), "{ not json");
		RemoteParametersOverride.LoadParametersIfExist();
		Assert.True(RemoteParametersOverride.Active);
		// Reading fails and the bundled value of 10000 is used, with the override still active.
		Assert.Equal(10000, RemoteParametersOverride.Instance.CommonInfo_InitBalance);
	}
}
