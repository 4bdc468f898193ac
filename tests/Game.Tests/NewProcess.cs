using System;
using System.Reflection;
using com.playGenesis.VkUnityPlugin;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// What a new process starts with, for every fixture: tests share one process, so the game's statics that
/// outlive a scene (the clock, the loaded save, the passive popup's flag, the downloaded parameters, the server's last answers, the sign-in, the static events) start over.
/// </summary>
static class NewProcess
{
	public static void Start()
	{
		EngineLoop.Reset();
		// The clock runs, waits for the server's time, has no cheat offset and no listener.
		CoreExtensions.Pause(false);
		CoreExtensions.TimeIsCorrected = null;
		Cheats.TimeOffsetMin = 0;
		SetStatic(typeof(PassiveRevenuePopup), "Visible", false);
		SetStatic(typeof(RemoteParametersOverride), "Active", false);
		SetStatic(typeof(StorageHolder), "Storage", null);
		// The server's last answers, and no one signed in.
		ServerApi.SelfProfileSummary = null;
		ServerApi.PvpInfoLast = null;
		ServerApi.MoonInfo = null;
		ServerApi.Offers = null;
		ConcilRating.ConcilInfo = null;
		PvpManager.OtherProfile = null;
		SocialLink._fbButton = SocialLink._vkButton = true;
		FB.LogOut();
		VkApi.CurrentToken.access_token = null;
		// Buildings of an earlier game stay subscribed to the logic tick and would collect into this one.
		foreach (var f in typeof(EventManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
			if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
	}

	static void SetStatic(Type type, string property, object value) =>
		type.GetProperty(property).GetSetMethod(true).Invoke(null, new[] { value });
}
