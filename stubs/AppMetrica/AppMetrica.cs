// Stand-in for the AppMetrica analytics plugin, written from the game's calls.
using System.Collections.Generic;

/// <summary>Analytics: what it is told goes nowhere.</summary>
public class AppMetrica
{
	public static readonly AppMetrica Instance = new AppMetrica();

	public void ActivateWithAPIKey(string apiKey) { }
	public void ReportEvent(string message) { }
	public void ReportEvent(string message, Dictionary<string, object> parameters) { }
	public void OnPauseApplication() { }
	public void OnResumeApplication() { }
}
