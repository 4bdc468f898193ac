/*
 * Rebuilds the daily top list from DailyReport.DailyTop whenever it is enabled. Old rows are
 * destroyed, and the template is cloned once per player, ranked from 1 in server order.
 */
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

	private void OnEnable()
	{
		// An unsuccessful reply leaves the previous rows in place.
		if (!DailyReport.DailyTop.success)
		{
			return;
		}
		Transform parent = Template.transform.parent;
		// Only active children are destroyed, so the template must stay inactive to survive this
		// loop.
		for (int i = parent.childCount - 1; i >= 0; i--)
		{
			GameObject child = parent.GetChild(i).gameObject;
			if (child.activeSelf)
			{
				Object.Destroy(child);
			}
		}
		int rank = 1;
		ServerResponseDailyTopRaw.Player[] players = DailyReport.DailyTop.data.players;
		foreach (ServerResponseDailyTopRaw.Player player in players)
		{
			GameObject item = Object.Instantiate(Template.gameObject);
			item.transform.SetParent(parent);
			item.transform.localScale = Vector3.one;
			item.transform.SetAsLastSibling();
			item.GetComponent<DailyTopUserItem>().Init(player.name, player.country, player.Power, rank++, 0);
			item.SetActive(true);
		}
	}
}
