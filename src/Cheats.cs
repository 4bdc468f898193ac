/*
 * Debug-panel actions, each wired to a UI control, that edit Game.Storage directly (balance,
 * capital, tap level, crystals, tutorial step, buildings) and then raise EventManager events so
 * views refresh. Other actions reset or wipe the profile, trigger the fireman or investor, drive
 * Unity's Social API, switch music, resolution or ads provider, and download or export remote
 * parameters. Numeric inputs are parsed from Text fields with the invariant culture where given
 * and capped before use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BigNumber;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class Cheats : MonoBehaviour
{
	
	[SerializeField] private Transform _fromCrystalls;
	[SerializeField] private Text _curTrack;
	
	private static bool _resolutionSwitched = false;
	public static int TimeOffsetMin = 0;
	
	

	public void SetBalance(Text text)
	{
		SetBalance(text.text);
	}
	
	/// <summary>
	/// The same parsed number becomes both Balance and Capital.
	/// </summary>
	public void SetBalance(string text)
	{
		var balaceNew = new FastBigNumber(text);
		Game.Storage.Balance = balaceNew;
		Game.Storage.Capital = balaceNew;
	}
	
	public void BalanceMult(int mult)
	{
		Game.Storage.Balance *= mult;
		Game.Storage.Capital *= mult;
	}

	public void RpcSet(Text text)
	{
		// Only positive integers apply, capped at 10 000, e.g. 25000 becomes 10000.
		var fromText = int.TryParse(text.text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var val);
		if (fromText && val > 0)
		{
			val = Math.Min(val, 10_000);
			
			Game.Storage.TapLevel = (uint)val;
			Game.Storage.Balance ++;
		}
	}
	
	public void RpcMult(int mult)
	{
		// TapLevel times mult is capped at 10 000, e.g. 3000 times 4 gives 12000, stored as 10000.
		int value = (int) (Game.Storage.TapLevel * mult);
		value = Math.Min(value, 10_000);
		
		Game.Storage.TapLevel = (uint)value;
		Game.Storage.Balance ++;
	}
	
	public void CrystalsSet(Text text)
	{
		var fromText = int.TryParse(text.text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var val);
		if (fromText && val > 0)
		{
			// Capped at one million crystals, then animated from the _fromCrystalls position.
			val = Math.Min(val, 1_000_000);
			Game.Storage.Crystals = (uint) val;
		}
		
		Game.Instance.AnimateCrystalls.Animate(val, _fromCrystalls.position, AnimateCrystalls.Type.Crystalls);
	}
	
	public void CrystalsMult(int mult)
	{	
		int value = (int) (Game.Storage.Crystals * mult);
		value = Math.Min(value, 1_000_000);
		Game.Storage.Crystals = (uint) value;
		Game.Instance.AnimateCrystalls.Animate(value, _fromCrystalls.position, AnimateCrystalls.Type.Crystalls);
	}
	
	public void CrystallsUintMax()
	{	
		Game.Storage.SaveData.Crystals -= 999;
		EventManager.OnCrystalsChanged();
	}

	public void InitFireman()
	{
		// Picks a random bought building (level above 0) with no active fireman and starts a
		// 5-hour, 55-crystal job on it. The fireman view is initialised directly only when that
		// building is already shown; otherwise the current building index is switched to it.
		if (!Game.Instance.Fireman.CanRunNow())
			return;
		
		List<int> availableBuildings = new List<int>(10); 
		
		for (int i = 0; i < Game.Instance.BuildingInfos.Length; i++)
		{
			var buildingInfo = Game.Instance.BuildingInfos[i];

			if (buildingInfo.Level == 0)
				continue;

			if (buildingInfo.FiremanIsActive)
				continue;
			
			availableBuildings.Add(i);
		}
		
		if (availableBuildings.Count == 0)
		{
			Logger.Info("Нет купленных зданий без пожара");
			return;
		}

		var index = Random.Range(0, availableBuildings.Count);
		index = availableBuildings[index];
		var info = Game.Instance.BuildingInfos[index];
		info.FiremanBeginWork = CoreExtensions.Now;
		info.FiremanDuration = TimeSpan.FromHours(5);
		info.FiremanCrystals = 55;
		Game.Storage.SaveData.LastFireA = CoreExtensions.Now + TimeSpan.FromHours(5);

		if (Game.Instance.CurrentBuildingIndex == index)
		{
			Game.Instance.Fireman.Init(info, Game.Instance.BuildingView.CurrentBuilding);
		}
		else
		{
			Game.Instance.CurrentBuildingIndex = index;
		}
		
		GetComponentInParent<Panel>().Hide();
	}

	/// <summary>
	/// A negative type shows the investor with no revenue type; any other value is cast to
	/// Investor.RevenueType.
	/// </summary>
	public void Investor(int type)
	{
		if (type < 0)
			Game.Instance.Investor.Show();
		else
			Game.Instance.Investor.Show((Investor.RevenueType)type);
	}

	public void DelParams()
	{
		var pathParams = Path.Combine(Application.persistentDataPath, "params.json");
		if (File.Exists(pathParams))
		{
			File.Delete(pathParams);
		}
	}

	public void ResetStorage()
	{
		Debug.LogError("OBSOLED !!!");
	}
	
	public void DelProfile()
	{
		ResetStorageStat();
	}
	
	/// <summary>
	/// Asks the server to delete the profile and, only on success, wipes the local save and
	/// rebuilds storage, player, buildings, tutorial and UI. The tutorial step is saved as
	/// FacebookLoginNeed, the building view is forced to change and the council vote cleared, then
	/// the step is saved again as Target_Building1 before TutorialManager is re-initialised.
	/// </summary>
	public static void ResetStorageStat()
	{
		ServerApi.DebugDelProfile(b => {
			if (!b) return;

			var path = Storage.Path;
			if (File.Exists(path))
			{
				// очистону по старому!
				File.Delete(path);
			}
			Game.Storage.SetInitState();
			Game.Instance.PlayerInfo.Reset();
			foreach (var info in Game.Instance.BuildingInfos)
			{
				info.Init();
				info.RecalcRpcInit();
			}

			EventManager.OnAbilityUpgraded();
			EventManager.OnBuildingChanged();
			EventManager.OnCrystalsChanged();
			
			Game.Instance.TasksManager.LayoutGroup.enabled = true;
			EventManager.OnCheckTasks();
			
			PanelManager.CloseAll();
			
			Game.Storage.SaveData.TimeOffsetMin = 0;
			Game.Storage.Save();
			
			Game.Instance.PvpButton.SetActive(false);
			Game.Instance.MoonButton.SetActive(false);
			FindObjectOfType<SocialLink>().LogOutAll(true);

			Game.Storage.SaveData.Statistics.TutorialStep = (int) TutorialManager.Step.FacebookLoginNeed;
			Game.Storage.Save(false);
			
			Game.Instance.BuildingView.ForceChangeBuilding();
			Game.Storage.SaveData.CouncilVoteFor = null;
			Game.Storage.SaveData.Statistics.TutorialStep = (int) TutorialManager.Step.Target_Building1;
			Game.Storage.Save(false);
			
			FindObjectOfType<TutorialManager>().Init(false);
		
			FindObjectOfType<BuildingSelector>().DoWork();
			ChangeBackground.Instance.SetBackground();
		});
	}
	
	public void ForceAdsProvider(int prov)
	{
		AdcAdManager.AdsForceProvider = prov;
	}

	public void SkipTutoria()
	{
		SkipTutorialStat();
	}
	
	/// <summary>
	/// Setting the step to Done is applied by SetTutorialStep.
	/// </summary>
	public static void SkipTutorialStat()
	{
		Game.Storage.SaveData.Statistics.TutorialStep = (int) TutorialManager.Step.Done;
		TutorialManager.Instance.SetTutorialStep(false);
	}
	
	/// <summary>
	/// Sets the reset time of all five super abilities to 1 and restarts the tutorial from the
	/// first building target.
	/// </summary>
	public void ResetTutorial()
	{
		PanelManager.CloseAll();

		for (int i = 0; i < 5; i++)
		{
			Game.Storage.SaveData.SuperAbilityResetTime[i] = 1;
		}

		Game.Storage.SaveData.Statistics.TutorialStep = (int)TutorialManager.Step.Target_Building1;
		FindObjectOfType<TutorialManager>().Init(true);
	}

	public void Notif()
	{
		Game.Storage.SaveData.ActiveGameDuration = 50f;
		Game.Storage.Save(false);
		
		
		DoNext();
	}

	/// <summary>
	/// Exercises Unity's Social API: shows the achievements UI, logs loaded achievements and
	/// descriptions from their callbacks, logs each friend, and reports progress for Achievement01.
	/// </summary>
	private void DoNext()
	{
		// 1. Show all achievenments UI for the player
		Social.ShowAchievementsUI();

		// Load localized list of achievements
		Social.Active.LoadAchievements(achievements =>
		{
			Debug.LogFormat("LoadAchievements: {0}", achievements.Length);
			for (var i = 0; i < achievements.Length; i++)
			{
				Debug.LogFormat("Achievement '{0}', h: {1}, c: {2}, %: {3}", 
					achievements[i].id, 
					achievements[i].hidden,
					achievements[i].completed,
					achievements[i].percentCompleted);
			}
		});

		// Load localized list of achievements
		Social.LoadAchievementDescriptions(achievements =>
		{
			Debug.LogFormat("LoadAchievementDescriptions: {0}", achievements.Length);
			for (var i = 0; i < achievements.Length; i++)
			{
				Debug.LogFormat("AchievementDescription '{0}', T: '{1}', Ach: '{2}', Unach: '{3}' pts: {4}",
					achievements[i].id,
					achievements[i].title,
					achievements[i].achievedDescription,
					achievements[i].unachievedDescription,
					achievements[i].points
					);
			}
		});

		foreach (var friend in Social.localUser.friends)
		{
			Debug.LogFormat("Friend: {0} {1} {2}", friend.id, friend.userName, friend.state);
		}

		Social.ReportProgress("Achievement01", 0.5, b =>
		{
			Debug.LogFormat("ReportProgress: {0}", b);
		});
	}

	public void NextTrack()
	{
		SoundManager.Instance.NextTrack();
		_curTrack.text = SoundManager.Instance.TrackName;
	}
	
	public void StopTrack()
	{
		SoundManager.Instance.StopTrack();
	}

	public void HalfResolution()
	{
		// Only the first call shrinks the resolution, by a quarter, e.g. 1920x1080 to 1440x810.
		if (_resolutionSwitched)
			return;
		_resolutionSwitched = true;

		// Each supported resolution is printed before the switch to fullscreen at three quarters
		// size.
		var res = Screen.resolutions;
		foreach (var resolution in res)
		{
			print(resolution.ToString());
		}
		
		Screen.SetResolution((int)(Screen.width * 0.75f), (int)(Screen.height * 0.75f), true);
	}

	/// <summary>
	/// Maxes the account: every building at level 150 with autocollect and revenue upgrade 2, tap
	/// level and crystals at 2500, tutorial done, and five super abilities at level 2. Capital is
	/// set to the same huge balance.
	/// </summary>
	public void BuyAll()
	{
		foreach (BuildingInfo buildingInfo in Game.Instance.BuildingInfos)
		{
			buildingInfo.Level = 150;
			buildingInfo.Autocollect = true;
			buildingInfo.SetRevenueUpgradeLevel(2);
			EventManager.OnBuildingUpgraded(buildingInfo);
		}

		Game.Storage.TapLevel = 2500;
		Game.Storage.Crystals = 2500;
		Game.Storage.SaveData.Statistics.TutorialStep = (int) TutorialManager.Step.Done;
		TutorialManager.Instance.SetTutorialStep(false);
		
		Game.Instance.PlayerInfo.SetRevenueUpgradeAllLevel(2);
		
		for (int i = 0; i < 5; i++)
		{
			Game.Storage.SuperAbilityLevel[i] = 2;
		}
		
		Game.Storage.Balance = new FastBigNumber("7770000000000000000000000000000000000000000000000000000");
		Game.Storage.Capital = Game.Storage.Balance;
		
		EventManager.OnBuildingChanged();
		EventManager.OnAbilityUpgraded();
		EventManager.OnMoneyChanged();
	}

	/// <summary>
	/// Drops every building to level 55 with autocollect off and no revenue upgrade.
	/// </summary>
	public void SellBuildings()
	{
		foreach (BuildingInfo buildingInfo in Game.Instance.BuildingInfos)
		{
			buildingInfo.Level = 55;
			buildingInfo.Autocollect = false;
			buildingInfo.SetRevenueUpgradeLevel(0);
			EventManager.OnBuildingUpgraded(buildingInfo);
		}
		EventManager.OnBuildingChanged();
		EventManager.OnAbilityUpgraded();
		EventManager.OnMoneyChanged();
	}
	
	/// <summary>
	/// Wipes the local save and params.json and rebuilds state as ResetStorageStat does, but
	/// without deleting the server profile. After ServerApi.Progress calls back, whatever its
	/// result, the tutorial step is saved again and remote parameters are downloaded.
	/// </summary>
	public void DownloadParameters()
	{
		var path = Storage.Path;
		if (File.Exists(path))
		{
			// очистону по старому!
			File.Delete(path);
		}

		var pathParams = Path.Combine(Application.persistentDataPath, "params.json");
		if (File.Exists(pathParams))
		{
			File.Delete(pathParams);
		}
		
		Game.Storage.SetInitState();
		Game.Instance.PlayerInfo.Reset();
		foreach (var info in Game.Instance.BuildingInfos)
		{
			info.Init();
			info.RecalcRpcInit();
		}

		EventManager.OnAbilityUpgraded();
		EventManager.OnBuildingChanged();
		EventManager.OnCrystalsChanged();
		
		PanelManager.CloseAll();
		
		Game.Storage.SaveData.Statistics.TutorialStep = (int) TutorialManager.Step.Target_Building1;
		Game.Storage.SaveData.TimeOffsetMin = 0;
		Game.Storage.Save();
		
		ServerApi.Progress(true, b =>
		{
			Game.Storage.SaveData.Statistics.TutorialStep = (int) TutorialManager.Step.Target_Building1;
			Game.Storage.Save();
			

			Game.Instance.BuildingView.ForceChangeBuilding();

			RemoteParametersOverride.DownloadParameters();
		});
	}

	public void ExportParameters()
	{
		RemoteParametersOverride.SaveParameters();
	}
	
	public void SetOffset(Text text)
	{
		// A non-negative value is kept in the static offset; the log shows the saved offset plus
		// it, e.g. 30 saved and 15 entered gives 45. Any other input resets the offset to 0.
		if (int.TryParse(text.text, out var val) && val >= 0)
		{
			TimeOffsetMin = val;
			Logger.Info("Time offset set to <b>{0} min</b>, total offset on next app activation will be <b>{1} min</b>", val, Game.Storage.SaveData.TimeOffsetMin + val);
		}
		else
		{
			TimeOffsetMin = 0;
		}
	}
	
	public void LimitFPS()
	{
		FacebookFriends.LoginAndGetFriends();
	}

	public void MoneyChangeLimitSet(Text text)
	{
		// A positive value is clamped to at most 100 frames, e.g. 250 becomes 100.
		var fromText = int.TryParse(text.text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var val);
		if (fromText && val > 0)
		{
			val = Mathf.Clamp(val, 0, 100);
			DelayMoneyChangedEvent.Instance.DelayFrames = val;
		}
	}

	
	
	[ContextMenu("Do")]
	public void Test()
	{
		var date = DateTime.Now;
		var str = date.Serialize();
	}
}
