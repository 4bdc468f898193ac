using UnityEngine;
using UnityEngine.UI;

public class DailyReportUI : MonoBehaviour
{
	public Text Message1;

	public Text Message2;

	public Text Message3;

	public Text Message4;

	public Text Message5;

	public Text Message6;

	public Text Description;

	public DailyTopUserItem Template;

	public GameObject ShowTopButton;

	/// <summary>
	/// Assumes DailyTop was set by DailyReport. A null DailyTop or data throws here.
	/// </summary>
	private void OnEnable()
	{
		if (!DailyReport.DailyTop.success)
		{
			return;
		}
		Transform parent = Template.transform.parent;
		// Destroys the active clones from the last display. The inactive Template is kept, because
		// only active children are removed.
		for (int num = parent.childCount - 1; num >= 0; num--)
		{
			GameObject gameObject = parent.GetChild(num).gameObject;
			if (gameObject.activeSelf)
			{
				Object.Destroy(gameObject);
			}
		}
		int num2 = 1;
		ServerResponseDailyTopRaw.Player[] players = DailyReport.DailyTop.data.players;
		foreach (ServerResponseDailyTopRaw.Player player in players)
		{
			GameObject gameObject2 = Object.Instantiate(Template.gameObject);
			gameObject2.transform.SetParent(parent);
			gameObject2.transform.localScale = Vector3.one;
			gameObject2.transform.SetAsLastSibling();
			// Ranks start at 1 and follow the server order.
			gameObject2.GetComponent<DailyTopUserItem>().Init(player.name, player.country, player.Power, num2++, 0);
			gameObject2.SetActive(true);
		}
	}
}
