// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms) and Google Play Games (GooglePlayGames), written from the game's calls.
using System;
using System.Collections.Generic;
using StandIns;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public enum UserState { Online, OnlineAndAway, OnlineAndBusy, Offline, Playing }

	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
		UserState state { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
		bool underage { get; }
		IUserProfile[] friends { get; }
	}

	public interface IAchievement
	{
		string id { get; }
		double percentCompleted { get; }
		bool completed { get; }
		bool hidden { get; }
	}

	public interface IAchievementDescription
	{
		string id { get; }
		string title { get; }
		string achievedDescription { get; }
		string unachievedDescription { get; }
		int points { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void LoadAchievements(Action<IAchievement[]> callback);
		void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback);
		void ShowAchievementsUI();
	}
}

namespace UnityEngine
{
	/// <summary>The social platform in use (Google Play Games' stand-in).</summary>
	public static class Social
	{
		public static ISocialPlatform Active { get; set; } = GooglePlayGames.PlayGamesPlatform.Instance;
		public static ILocalUser localUser => Active.localUser;
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active.ReportProgress(achievementID, progress, callback);
		public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) => Active.LoadAchievementDescriptions(callback);
		public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
	}
}

namespace GooglePlayGames
{
	/// <summary>
	/// Signs in the one local account (GAME_USER_NAME / GAME_USER_ID, not underage, no friends). Achievement progress
	/// is kept (<see cref="Progress"/>) and every call recorded (<see cref="Calls"/>); callbacks come on the next frame
	/// and report success.
	/// </summary>
	public class PlayGamesPlatform : ISocialPlatform
	{
		public static bool DebugLogEnabled { get; set; }
		public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();
		public static readonly List<string> Calls = new List<string>();
		public static readonly Dictionary<string, double> Progress = new Dictionary<string, double>();

		public static PlayGamesPlatform Activate()
		{
			Calls.Add("Activate");
			UnityEngine.Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser { get; } = new LocalUser();

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Calls.Add("ReportProgress:" + achievementID + ":" + progress.ToString(System.Globalization.CultureInfo.InvariantCulture));
			Progress[achievementID] = Progress.TryGetValue(achievementID, out var old) ? Math.Max(old, progress) : progress;
			LocalAccount.Later(() => callback?.Invoke(true));
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			Calls.Add("LoadAchievements");
			var list = new List<IAchievement>();
			foreach (var kv in Progress) list.Add(new Achievement(kv.Key, kv.Value));
			LocalAccount.Later(() => callback?.Invoke(list.ToArray()));
		}

		/// <summary>No descriptions are known here.</summary>
		public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
		{
			Calls.Add("LoadAchievementDescriptions");
			LocalAccount.Later(() => callback?.Invoke(new IAchievementDescription[0]));
		}

		/// <summary>
		/// Nothing is shown here; the call is only recorded.
		/// </summary>
		public void ShowAchievementsUI() => Calls.Add("ShowAchievementsUI");

		sealed class Achievement : IAchievement
		{
			public Achievement(string id, double percent) { this.id = id; percentCompleted = percent; }
			public string id { get; }
			public double percentCompleted { get; }
			public bool completed => percentCompleted >= 100.0;
			/// <summary>
			/// hidden is always false here, whatever the achievement's setting.
			/// </summary>
			public bool hidden => false;
		}

		sealed class LocalUser : ILocalUser
		{
			public void Authenticate(Action<bool> callback)
			{
				Calls.Add("Authenticate");
				LocalAccount.Later(() => { authenticated = true; callback?.Invoke(true); });
			}
			public bool authenticated { get; private set; }
			public bool underage => false;
			public IUserProfile[] friends => new IUserProfile[0];
			public string userName => LocalAccount.Name;
			public string id => LocalAccount.Id;
			public UserState state => UserState.Online;
		}
	}
}
