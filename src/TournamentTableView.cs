/*
 * Shows the PvP tournament table, its reward boosts, a countdown to league end and a three-slot
 * league strip, all read from PvpManager.Instance.PvpInfo.tournament. OnEnable refills the table
 * unless ShowAndAnimate has set _fromResults. It also starts a once-per-second timer and refreshes
 * the strip. Rows and reward slots are cloned from templates under the templates' own parents.
 * ShowAndAnimate reads the player's old rank before refilling, then scrolls to the player's row
 * and animates it to its new rank while input is off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class TournamentTableView : MonoBehaviour
{
	[SerializeField] private TournamentBoostBase _template;
	[SerializeField] private Text _timerToLeagueEnd;

	[SerializeField] private RectTransform _separatorTop;
	[SerializeField] private RectTransform _separatorSecond;
	[SerializeField] private RectTransform _separatorSecondBkg;
	[SerializeField] private TournamentTableItem _itemTemplate;
	[SerializeField] private Sprite _leagueSmall;
	[SerializeField] private Sprite _leagueBig;

	[SerializeField] private Button _attackRandomButton;
	[SerializeField] private Slider _leagueSlider;
	[SerializeField, Space] private Image[] _leagueProgress = new Image[3];
	[SerializeField] private Text[] _leagueProgressText = new Text[3];
	private TournamentTableItem[] _tableItems;
	private bool _fromResults;
	private TournamentBoostBase[] _items;

	private void OnEnable()
	{
		// Animate runs its own Fill after reading the old rank, so filling here would erase the
		// rank it needs.
		if (!_fromResults)
		{
			Fill();
		}

		// Stops any earlier updater so only one timer loop runs per enable.
		StopAllCoroutines();
		StartCoroutine(TimerUpdater());

		SetLeagueProgress();
	}

	private void OnDisable()
	{
		_fromResults = false;
	}

	private void Fill()
	{
		var info = PvpManager.Instance.PvpInfo.tournament;
		FillRewards(info);

		// Rows are created only on the first fill; later fills reuse them and index them by the
		// current table length.
		if (_tableItems == null)
		{
			FillGameObjects(info.table.Length);
		}

		for (var i = 0; i < info.table.Length; i++)
		{
			_tableItems[i].Init(info.table[i], i + 1);
		}


		var verticalLayoutGroup = _itemTemplate.transform.parent.GetComponent<VerticalLayoutGroup>();
		var itemHeight = _itemTemplate.GetComponent<LayoutElement>().preferredHeight;
		var separatorHeigth = _separatorSecond.GetComponent<LayoutElement>().preferredHeight;
		// Sizes the background behind the rows after the top three. For example, 10 rows of height
		// 100 with spacing 10 and a separator of 40 give 7*110 + 40 - 10 = 800.
		var secondSepHeight = (info.table.Length - 3) * (itemHeight + verticalLayoutGroup.spacing)
		                      + separatorHeigth - 10;

		_separatorSecondBkg.sizeDelta = Vector2.up * secondSepHeight;
	}

	private void FillRewards(ServerResponseTournamentInfoRaw.Data info)
	{
		var boostCounts = new Dictionary<string, int>();
		// Each distinct boost id gets one slot showing its count, e.g. [a, a, b] gives a:2 and
		// b:1.
		foreach (var boost in PvpManager.Instance.PvpInfo.tournament.reward_boosts)
		{
			if (boostCounts.ContainsKey(boost))
			{
				boostCounts[boost]++;
			}
			else
			{
				boostCounts.Add(boost, 1);
			}
		}

		// Slots are rebuilt only when the number of distinct boosts changes, and dictionary
		// enumeration order decides which slot shows which boost.
		if (_items == null || _items.Length != boostCounts.Count)
		{
			FillRewardsGameObjects(boostCounts.Count);
		}

		var index = 0;
		foreach (var item in boostCounts)
		{
			_items[index].Init(item.Key, item.Value);
			index++;
		}
	}

	private void FillRewardsGameObjects(int count)
	{
		var parent = _template.transform.parent;
		// Walks from the end, and keeps only children tagged Template, so the prototype must carry
		// that tag to survive.
		for (var i = parent.childCount - 1; i >= 0; i--)
		{
			if (parent.GetChild(i).CompareTag("Template"))
			{
				continue;
			}

			Destroy(parent.GetChild(i).gameObject);
		}

		_items = new TournamentBoostBase[count];

		for (var i = 0; i < count; i++)
		{
			var go = Instantiate(_template.gameObject);
			_items[i] = go.GetComponent<TournamentBoostBase>();
			var goTransform = go.transform;
			goTransform.SetParent(parent);
			goTransform.localScale = Vector3.one;
			goTransform.SetAsLastSibling();
			go.SetActive(true);
			// Untagged clones are removed by the next clear.
			go.tag = "Untagged";
		}
	}

	private void FillGameObjects(int count)
	{
		// The top separator leads the list, and the second separator is moved after the third row
		// to split off the top three.
		_separatorTop.SetAsFirstSibling();

		var parent = _itemTemplate.transform.parent;
		_tableItems = new TournamentTableItem[count];


		for (var i = 0; i < count; i++)
		{
			var go = Instantiate(_itemTemplate.gameObject);
			_tableItems[i] = go.GetComponent<TournamentTableItem>();
			var goTransform = go.transform;
			goTransform.SetParent(parent);
			goTransform.localScale = Vector3.one;
			goTransform.SetAsLastSibling();
			go.SetActive(true);

			if (i == 2)
			{
				_separatorSecond.SetAsLastSibling();
			}
		}
	}

	private IEnumerator TimerUpdater()
	{
		while (true)
		{
			var left = PvpManager.Instance.PvpInfo.tournament.EndTime - CoreExtensions.UnbiasedNowServer;
			// Once time is up, the label shows zero, a PvP info refresh is requested and the
			// slider is pinned full. This repeats every second for as long as the remaining time
			// stays at or below zero.
			if (left.TotalSeconds <= 0)
			{
				_timerToLeagueEnd.text = TimeSpan.Zero.ToProgressTime();
				PvpManager.Instance.UpdatePvpInfo(false, false);
				SetLeagueSlider(1);
			}
			else
			{
				_timerToLeagueEnd.text = left.ToProgressTime();
				SetLeagueSlider();
			}

			yield return new WaitForSeconds(1);
		}
	}

	private void SetLeagueSlider(float progress = float.MinValue)
	{
		// The float.MinValue default means the progress is taken from elapsed time, e.g. 3 of 4
		// days left gives 1 - 0.75 = 0.25.
		if (progress < 0)
		{
			var left = PvpManager.Instance.PvpInfo.tournament.EndTime - CoreExtensions.UnbiasedNowServer;
			var total = PvpManager.Instance.PvpInfo.tournament.EndTime - PvpManager.Instance.PvpInfo.tournament.StartTime;
			progress = 1f - (float) (left.TotalSeconds / total.TotalSeconds);
		}

		var level = PvpManager.Instance.PvpInfo.tournament.level;


		// Level 1 maps progress into 0.13–0.37, so 0.5 gives 0.25. The last level pins the slider
		// at 1, and the other levels map into 0.65–0.90.
		if (level == 1)
		{
			_leagueSlider.value = progress * (0.37f - 0.13f) + 0.13f;
		}

		else if (level == PvpManager.Instance.PvpInfo.tournament.last_level)
		{
			_leagueSlider.value = 1;
		}

		else
		{
			_leagueSlider.value = progress * 0.25f + 0.65f;
		}
	}

	private void SetLeagueProgress()
	{
		var info = PvpManager.Instance.PvpInfo.tournament;
		// The localized term is unescaped and stripped of spaces, then formatted with a league
		// number.
		var text = LocalizationManager.GetTermTranslation("Map/Tournament/League2");
		text = Regex.Unescape(text);
		text = text.Replace(" ", string.Empty);
		var level = info.level;
		SetLeagueSlider();

		// The big sprite marks the current league: the first slot at level 1, the last slot at
		// last_level, and the middle slot otherwise, with neighbouring levels labelled around it.
		if (level == 1)
		{
			_leagueProgress[0].sprite = _leagueBig;
			_leagueProgress[1].sprite = _leagueSmall;
			_leagueProgress[2].sprite = _leagueSmall;

			_leagueProgressText[0].text = string.Format(text, level);
			_leagueProgressText[1].text = string.Format(text, level + 1);
			_leagueProgressText[2].text = string.Format(text, level + 2);
		}

		else if (level == info.last_level)
		{
			_leagueProgress[0].sprite = _leagueSmall;
			_leagueProgress[1].sprite = _leagueSmall;
			_leagueProgress[2].sprite = _leagueBig;

			_leagueProgressText[0].text = string.Format(text, level - 2);
			_leagueProgressText[1].text = string.Format(text, level - 1);
			_leagueProgressText[2].text = string.Format(text, level);
		}

		else
		{
			_leagueProgress[0].sprite = _leagueSmall;
			_leagueProgress[1].sprite = _leagueBig;
			_leagueProgress[2].sprite = _leagueSmall;

			_leagueProgressText[0].text = string.Format(text, level - 1);
			_leagueProgressText[1].text = string.Format(text, level);
			_leagueProgressText[2].text = string.Format(text, level + 1);
		}
	}

	public void ShowAndAnimate(bool win)
	{
		_fromResults = true;
		transform.parent.GetComponent<Panel>().Show();

		StartCoroutine(Animate());
	}

	private IEnumerator Animate()
	{
		// Input stays off for the whole animation, about three seconds, and is switched back on at
		// the end.
		var eventSystem = FindObjectOfType<EventSystem>();
		eventSystem.enabled = false;


		// Read before Fill, while the rows still hold the previous table; this stays 0 if no row
		// is the player.
		var oldPos = 0;
		for (var i = 0; i < _tableItems.Length; i++)
		{
			if (!_tableItems[i].Player.you)
			{
				continue;
			}

			oldPos = i + 1;
			break;
		}

		Fill();

		TournamentTableItem item = null;
		var newPos = 0;

		for (var i = 0; i < _tableItems.Length; i++)
		{
			if (!_tableItems[i].Player.you)
			{
				continue;
			}

			item = _tableItems[i];
			newPos = i + 1;
			break;
		}

		// Shows the old rank again so that AnimatePosition can move the row from old to new.
		item.Init(item.Player, oldPos);

		var scroll = GetComponentInChildren<ScrollRect>();
		// Sibling index over the last child index, inverted because a vertical position of 1 is
		// the top. For example, index 2 of 11 children gives 0.2, so the scroll target is 0.8.
		var normalizePosition = (float) item.transform.GetSiblingIndex() /
		                        (scroll.content.transform.childCount - 1);
		DOTween.To(() => scroll.verticalNormalizedPosition, value => scroll.verticalNormalizedPosition = value,
			1 - normalizePosition, 0.75f);


		yield return new WaitForSeconds(1);
		item.AnimatePosition(oldPos, newPos);

		yield return new WaitForSeconds(2);

		eventSystem.enabled = true;
		_fromResults = false;
	}

	[UsedImplicitly]
	public void AttackRandomPlayer()
	{
		var data = PvpManager.Instance.PvpInfo.tournament;

		var opponents = new List<ServerResponseTournamentInfoRaw.Player>(data.table.Length);

		for (var i = 0; i < data.table.Length; i++)
		{
			// Skips players with win status and the player; with no candidates left nothing is
			// sent, otherwise one is picked at random.
			if (data.table[i].status == ServerResponseTournamentInfoRaw.Status.win)
			{
				continue;
			}

			if (data.table[i].you)
			{
				continue;
			}

			opponents.Add(data.table[i]);
		}

		if (opponents.Count == 0)
		{
			return;
		}

		PvpManager.Instance.TournamentAttackPlayer(opponents[Random.Range(0, opponents.Count)]);
	}
}
