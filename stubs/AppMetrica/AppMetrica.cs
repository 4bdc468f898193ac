// Stand-in for the AppMetrica analytics plugin, written from the game's calls.
using System.Collections.Generic;

/// <summary>Records what it is told: activation keys, reported events and pause/resume calls.</summary>
public class AppMetrica
{
	public static readonly AppMetrica Instance = new AppMetrica();

	/// <summary>Every reported event: its name and its parameters (null when none).</summary>
	public static readonly List<KeyValuePair<string, Dictionary<string, object>>> Events = new List<KeyValuePair<string, Dictionary<string, object>>>();
	/// <summary>Activation keys and "pause"/"resume", in order.</summary>
	public static readonly List<string> Calls = new List<string>();

	public void ActivateWithAPIKey(string apiKey) => Calls.Add("activate:" + apiKey);
	public void ReportEvent(string message) => Events.Add(new KeyValuePair<string, Dictionary<string, object>>(message, null));
	public void ReportEvent(string message, Dictionary<string, object> parameters)
		=> Events.Add(new KeyValuePair<string, Dictionary<string, object>>(message, parameters == null ? null : new Dictionary<string, object>(parameters)));
	public void OnPauseApplication() => Calls.Add("pause");
	public void OnResumeApplication() => Calls.Add("resume");
}
