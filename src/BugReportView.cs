/*
 * Clears its input on show, enables sending only for text longer than five characters, and sends
 * the text with the console logs before hiding itself.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class BugReportView : MonoBehaviour
{
	public Text InputText;
	public Button Button;

	private void OnEnable()
	{
		InputText.text = string.Empty;
	}

	[UsedImplicitly]
	public void Send()
	{
		var logs = FindObjectOfType<DraggableConsoleController>().GetAllLogs();
		gameObject.SetActive(false);
		ServerApi.DebugLogBug(InputText.text, logs, false);
	}

	[UsedImplicitly]
	public void Check()
	{
		Button.interactable = InputText.text.Length > 5;
	}
}
