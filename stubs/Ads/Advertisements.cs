// Stand-in for Unity Ads (UnityEngine.Advertisements), written from the game's calls.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	/// <summary>An ad is always ready and is watched to the end (the callback comes on the next frame).</summary>
	public static class Advertisement
	{
		public static bool IsReady(string placementId = null) => true;

		public static void Show(string placementId = null, ShowOptions showOptions = null)
		{
			Action h = null;
			h = () => { EngineLoop.OnFrame -= h; showOptions?.resultCallback?.Invoke(ShowResult.Finished); };
			EngineLoop.OnFrame += h;
		}
	}
}
