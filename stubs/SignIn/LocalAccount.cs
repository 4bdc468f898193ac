// Stand-in for the sign-in services (Facebook, VK, Google Play Games): their one local account, written from the game's calls.
using System;
using UnityEngine;

namespace StandIns
{
	/// <summary>
	/// The one account every sign-in service signs in: name from the setting GAME_USER_NAME (default "Player"),
	/// id from GAME_USER_ID (default "local-1"). It has no friends.
	/// </summary>
	internal static class LocalAccount
	{
		internal static string Name => Setting("GAME_USER_NAME", "Player");
		internal static string Id => Setting("GAME_USER_ID", "local-1");
		internal static string FirstName => Name.Split(' ')[0];
		internal static string LastName { get { int i = Name.IndexOf(' '); return i < 0 ? "" : Name.Substring(i + 1); } }
		internal static string Token => "local-token-" + Id;

		/// <summary>The id as a number (for VK): the id itself when numeric, else its digits, else 1.</summary>
		internal static long NumericId
		{
			get
			{
				if (long.TryParse(Id, out var n)) return n;
				var digits = new string(Array.FindAll(Id.ToCharArray(), char.IsDigit));
				return digits.Length > 0 && long.TryParse(digits, out n) ? n : 1;
			}
		}

		static string Setting(string name, string fallback)
		{
			var v = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(v) ? fallback : v;
		}

		/// <summary>Runs <paramref name="a"/> on the next frame of the engine loop (services answer asynchronously).</summary>
		internal static void Later(Action a)
		{
			Action h = null;
			h = () => { EngineLoop.OnFrame -= h; a(); };
			EngineLoop.OnFrame += h;
		}
	}
}
