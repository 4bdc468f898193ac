// Stand-in for the ironSource ads SDK (offerwall), written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class IronSourceError
{
	readonly int _code;
	readonly string _description;
	public IronSourceError(int errorCode, string errorDescription) { _code = errorCode; _description = errorDescription; }
	public override string ToString() => _code + " : " + _description;
}

public static class IronSourceEvents
{
	public static event Action onOfferwallOpenedEvent, onOfferwallClosedEvent;
#pragma warning disable 0067 // raised by nothing here: the offerwall never fails and its availability never changes
	public static event Action<IronSourceError> onOfferwallShowFailedEvent, onGetOfferwallCreditsFailedEvent;
	public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
	public static event Action<bool> onOfferwallAvailableEvent;
#pragma warning restore 0067

	internal static void Opened() => onOfferwallOpenedEvent?.Invoke();
	internal static void Closed() => onOfferwallClosedEvent?.Invoke();
	internal static void Credited(Dictionary<string, object> d) => onOfferwallAdCreditedEvent?.Invoke(d);
}

public class IronSourceConfig
{
	public static IronSourceConfig Instance { get; } = new IronSourceConfig();
	public bool ClientSideCallbacks { get; private set; }
	public void setClientSideCallbacks(bool status) => ClientSideCallbacks = status;
}

/// <summary>
/// The offerwall opens and closes (one frame each) and has no credits: getOfferwallCredits answers only when a test
/// gave some with <see cref="TestGivesOfferwallCredits"/>. Every call is recorded in <see cref="Calls"/>.
/// </summary>
public class IronSource
{
	public static IronSource Agent { get; } = new IronSource();

	public static readonly List<string> Calls = new List<string>();
	static int _credits;

	/// <summary>Test hook: the next getOfferwallCredits reports these credits. Nothing else gives credits.</summary>
	public static void TestGivesOfferwallCredits(int credits) => _credits += credits;

	static void Later(Action a)
	{
		Action h = null;
		h = () => { EngineLoop.OnFrame -= h; a(); };
		EngineLoop.OnFrame += h;
	}

	public void init(string appKey) => Calls.Add("init:" + appKey);
	public void shouldTrackNetworkState(bool track) => Calls.Add("shouldTrackNetworkState:" + track);
	public void onApplicationPause(bool isPaused) => Calls.Add("onApplicationPause:" + isPaused);

	public void showOfferwall(string placementName)
	{
		Calls.Add("showOfferwall:" + placementName);
		Later(() => { IronSourceEvents.Opened(); Later(IronSourceEvents.Closed); });
	}

	public void getOfferwallCredits()
	{
		Calls.Add("getOfferwallCredits");
		if (_credits <= 0) return;
		var n = _credits.ToString();
		_credits = 0;
		Later(() => IronSourceEvents.Credited(new Dictionary<string, object> { { "credits", n }, { "totalCredits", n }, { "totalCreditsFlag", "false" } }));
	}
}
