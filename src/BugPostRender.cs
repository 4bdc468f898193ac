/*
 * Sends a bug report after the camera renders when the static grab flag is raised. OnPostRender
 * clears the flag so one request goes out per raise, and starts a coroutine that posts the static
 * message and log as a form. The coroutine then shows the outcome in a popup for five seconds
 * unless _silent is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BugPostRender : MonoBehaviour
{
	public Text PopupText;
	public GameObject Popup;

	public static string _log;
	public static string _msg;
	public static bool _silent;

	public static bool grab = false;

	private void OnPostRender()
	{
		if (!grab)
			return;

		grab = false;
		StartCoroutine(MakeScreenshot(_msg, _log));
	}

	private IEnumerator MakeScreenshot(string message, string log)
	{
		Popup.SetActive(false);
		yield return null;

		var form = new WWWForm();
		var headers = new Dictionary<string, string>(2);
		// Auth headers go out only when both tokens exist.
		if (ServerConnection.DeviceToken != null && ServerConnection.ProfileToken != null)
		{
			headers.Add("X-Auth-Key", ServerConnection.DeviceToken);
			headers.Add("X-Profile-Key", ServerConnection.ProfileToken);
		}

		form.AddField("data", log);
		form.AddField("message", message);
		// Content-Type is taken from the form so the request body and its declared format match.
		headers.Add("Content-Type", form.headers["Content-Type"]);

		var www = new WWW("https://api.game-server.example/v1/device/ticket", form.data, headers);
		yield return www;

		// The wait panel is closed whatever the outcome.
		PanelManager.WaitPanel(false, null);

		if (!string.IsNullOrEmpty(www.error))
		{
			if (!_silent)
			{
				SoundManager.PlayFeiShow();
			}
			Logger.Info("<color=blue>Server:</color> /device/ticket success FALSE: {0}; {1}", www.error, www.text);
			PopupText.text = "Error occurred during bug report sent. Please try again.";
		}
		else
		{
			Logger.Info("<color=blue>Server:</color> /device/ticket success TRUE: {0}", www.text);
			PopupText.text = "Your bug report successfully send. Thank you for help. ;-)";
		}
		www.Dispose();

		if (!_silent)
		{
			Popup.SetActive(true);
		}

		yield return new WaitForSeconds(5f);
		Popup.SetActive(false);
	}
}
