/*
 * Drives the council law panel. On each enable it hides the content behind a wait indicator and
 * fetches council info from the server. A coroutine then fills in the upcoming vote, the law in
 * force and the history list, resizes the panel and reveals the content. A vote goes through a
 * confirmation box, a server vote call, a local save of the chosen law and mode, and a fresh info
 * request that rebuilds the panel along the same path.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;
using BigNumber;
using I2.Loc;

public class ConcilLaw : MonoBehaviour
{
	[SerializeField] private Text _lawText;
	[SerializeField] private Text _timeRemaining;
	[SerializeField] private Text _curPower;
	[SerializeField] private Text _votingInfo;
	[SerializeField] private Image _lawIcon;
	[SerializeField] private Image _lawIconCur;
	[SerializeField] private Image _lawVotedForRed;
	[SerializeField] private Image _lawVotedForBlue;
	[SerializeField] private Button _btnRed;
	[SerializeField] private Button _btnBlue;
	[SerializeField] private CanvasGroup _content;
	[SerializeField] private RectTransform _wait;
	[SerializeField] private Text _sliderText;
	[SerializeField] private Slider _slider;
	[SerializeField] private Text _lightVersionFriends;
	[SerializeField] private Text _lightVersionEnemies;
	[SerializeField] private Text _hardVersionFriend;
	[SerializeField] private Text _hardVersionEnemies;
	
	
	[SerializeField] private Text _curBonus;
	[SerializeField] private Text _curTitle;
	[SerializeField] private Text _curLawHeader;
	[SerializeField] private Image _curBkg;
	[SerializeField] private Image _curIcon;
	[SerializeField] private Sprite _curBkgRed;
	[SerializeField] private Sprite _curBkgBlue;
	[SerializeField] private Sprite _curIconRed;
	[SerializeField] private Sprite _curIconBlue;
	
	[SerializeField] private SetHeightFromOther _container;
	[SerializeField] private SetHeightFromOther _scroll;
	[SerializeField] private SetHeightFromOther _groupHistoryHeight;
	[SerializeField] private GameObject _template;
	[SerializeField] private GameObject _groupVoting;
	[SerializeField] private GameObject _groupCurrent;
	[SerializeField] private GameObject _groupNoCurrent;
	[SerializeField] private GameObject _groupHistory;
	[SerializeField] private Text _templateDate;
	[SerializeField] private Text _templateName;
	[SerializeField] private Text _templatePower;
	
	[SerializeField] private Color _colorBlue;
	[SerializeField] private Color _colorRed;
	
	/// <summary>
	/// Time left until the next UTC midnight; at 21:30 UTC, for example, midnight is 2.5 hours
	/// away.
	/// </summary>
	private TimeSpan TimeRemaining
	{
		get
		{
			var curTime = CoreExtensions.UnbiasedNowServer.ToUniversalTime();
			var nextTime = curTime.AddDays(1).Date;
			return nextTime - curTime;
		}
	}


	[UsedImplicitly]
	public void VoteForLightVersion()
	{
		VotePromt(ServerResponseConcilLaw.Mode.common);
	}

	[UsedImplicitly]
	public void VoteForHardVersion()
	{
		VotePromt(ServerResponseConcilLaw.Mode.greedy);
	}

	/// <summary>
	/// Latest law data, set at the start of OnLawReceived and read by the vote callback to get the
	/// upcoming law's id.
	/// </summary>
	ServerResponseConcilInfoRawData.LawsData _response;

	void VotePromt(ServerResponseConcilLaw.Mode mode)
	{
		//можно выбрать только один закон
		MessageBox.Show(MessageBox.ViewType.Boss,
			"Concil/Title", mode == ServerResponseConcilLaw.Mode.common ? "Msg/LawVoting/Light" : "Msg/LawVoting/Hard",
			"Msg/ConfirmExit/Yes",
			"Msg/ConfirmExit/No",
			null, i =>
			{
				// Answers with an index above 1 end here without voting.
				if (i > 1)
					return;
				PanelManager.WaitPanel(true);
				ServerApi.ConcilLawVote(mode, success =>
				{
					if (success)
					{
						Game.Storage.SaveData.LastVoteLawId = _response.next.id;
						Game.Storage.SaveData.LastVoteLawMode = mode;
						Game.Storage.Save(true);

						// The id was saved just above, so userVote is true here: the marker for
						// the chosen mode shows and both buttons are disabled.
						var userVote = _response.next.id == Game.Storage.SaveData.LastVoteLawId;
						_lawVotedForBlue.enabled = userVote && Game.Storage.SaveData.LastVoteLawMode == ServerResponseConcilLaw.Mode.common;
						_lawVotedForRed.enabled = userVote && Game.Storage.SaveData.LastVoteLawMode == ServerResponseConcilLaw.Mode.greedy;
						_btnBlue.interactable = !userVote;
						_btnRed.interactable = _btnBlue.interactable;

						// The slider value is common power against the total, so the player's
						// power always adds to the maximum but adds to the value only for a common
						// vote. With common 300, greedy 200, power 50 and a greedy vote, this
						// gives max 550, value 300 and the text 300/250.
						_slider.maxValue += Game.Storage.SaveData.CouncilPrevPower;
						if (mode == ServerResponseConcilLaw.Mode.common)
						{
							_slider.value += Game.Storage.SaveData.CouncilPrevPower;
						}
				
						_sliderText.text = string.Format("{0}/{1}",
							new FastBigNumber((long) _slider.value).MoneyFormat(false),
							new FastBigNumber((long) (_slider.maxValue - _slider.value)).MoneyFormat(false));
					}
					// Info is fetched again whatever the vote result, and the wait panel closes
					// only when that request answers. A non-null answer runs Init, which requests
					// info once more and rebuilds the panel.
					ServerApi.ConcilInfo(data =>
					{
						PanelManager.WaitPanel(false);
						if (data != null)
						{
							Init();
						}
					});
				});
			});
	}

	/// <summary>
	/// Each enable resets the panel to the waiting look, so the content stays hidden and inactive
	/// until OnLawReceived finishes.
	/// </summary>
	void OnEnable()
	{
		_wait.DOKill();
		_wait.gameObject.SetActive(true);
		_content.alpha = 0;
		_content.interactable = false;
		Init();
	}

	void OnDisable()
	{
		_wait.DOKill();
		_wait.gameObject.SetActive(true);
		_content.alpha = 0;
		_content.interactable = false;
	}

	void Init()
	{
		ServerApi.ConcilInfo(data =>
		{
			if (data != null)
				StartCoroutine(OnLawReceived(data.laws));
		});
	}

	IEnumerator OnLawReceived(ServerResponseConcilInfoRawData.LawsData response)
	{
		_response = response;
		// The voting block appears only when there is an upcoming law and ConcilRating.IsFriend is
		// true.
		var canVote = response.next != null && ConcilRating.IsFriend;
		
		_groupVoting.SetActive(canVote);
		
		if (canVote)
		{
			_lawIcon.sprite = IconHolder.Instance.Dictionary[$"Law{(int)response.next.bonus_id}"];
			var totalPower = response.next.modes.common.power + response.next.modes.greedy.power;
			_lightVersionFriends.text = $"{response.next.modes.common.factor_friends.ToPercent()} {LocalizationManager.GetTermTranslation($"Laws/{response.next.bonus_id}")}";
			_lightVersionEnemies.text = $"{response.next.modes.common.factor_enemies.ToPercent()} {LocalizationManager.GetTermTranslation($"Laws/{response.next.bonus_id}")}";
			_hardVersionFriend.text = $"{response.next.modes.greedy.factor_friends.ToPercent()} {LocalizationManager.GetTermTranslation($"Laws/{response.next.bonus_id}")}";
			_hardVersionEnemies.text = $"{response.next.modes.greedy.factor_enemies.ToPercent()} {LocalizationManager.GetTermTranslation($"Laws/{response.next.bonus_id}")}";
			// The slider maximum is the sum of both modes and its value is the common power, so
			// the text reads common/greedy.
			_slider.maxValue = totalPower;
			_slider.value = response.next.modes.common.power;
			_sliderText.text = string.Format("{0}/{1}",
				new FastBigNumber(response.next.modes.common.power).MoneyFormat(false),
				new FastBigNumber(response.next.modes.greedy.power).MoneyFormat(false));
		
			_lawText.text = LocalizationManager.GetTermTranslation($"Laws/{response.next.bonus_id}/Title");

			var userVote = response.next.id == Game.Storage.SaveData.LastVoteLawId;
			_lawVotedForBlue.enabled = userVote && Game.Storage.SaveData.LastVoteLawMode == ServerResponseConcilLaw.Mode.common;
			_lawVotedForRed.enabled = userVote && Game.Storage.SaveData.LastVoteLawMode == ServerResponseConcilLaw.Mode.greedy;
			_btnBlue.interactable = !userVote;
			_btnRed.interactable = _btnBlue.interactable;
			// An existing vote for this law takes precedence over the power check. When
			// CouncilPrevPower is zero, both buttons are disabled even though the player has not
			// voted.
			if (userVote)
			{
				_votingInfo.text = LocalizationManager.GetTermTranslation("Concil/Law/InfoAlreadyVote");
			}
			else if (Game.Storage.SaveData.CouncilPrevPower == 0)
			{
				_votingInfo.text = LocalizationManager.GetTermTranslation("Concil/Law/InfoNoPower");
				_btnBlue.interactable = false;
				_btnRed.interactable = false;
			}
			else
			{
				_votingInfo.text = LocalizationManager.GetTermTranslation("Concil/Law/Info");
			}
		}
		
		//current laws
		var haveCurrentLaw = response.current != null;
		_groupCurrent.SetActive(haveCurrentLaw);
		_groupNoCurrent.SetActive(!haveCurrentLaw);
		if (response.current != null)
		{
			_lawIconCur.sprite = IconHolder.Instance.Dictionary[$"Law{(int)response.current.bonus_id}"];
			_curPower.text = new FastBigNumber(response.current.power).MoneyFormat(false);
			_curTitle.text = LocalizationManager.GetTermTranslation($"Laws/{response.current.bonus_id}/Title");
			// The bonus shown depends on the player's side: the friends factor when IsFriend,
			// otherwise the enemies factor, coloured blue or red to match.
			_curBonus.text = $"{(ConcilRating.IsFriend ? response.current.factor_friends.ToPercent() : response.current.factor_enemies.ToPercent())} {LocalizationManager.GetTermTranslation($"Laws/{response.current.bonus_id}")}";

			var isBlue = response.current.mode == ServerResponseConcilLaw.Mode.common;
			_curBkg.sprite = isBlue ? _curBkgBlue : _curBkgRed;
			_curIcon.sprite = isBlue ? _curIconBlue : _curIconRed;
			_curLawHeader.color = isBlue ? _colorBlue : _colorRed;
			_curBonus.color = ConcilRating.IsFriend ? _colorBlue : _colorRed;
		}

		//history laws
		var timeRemaining = TimeRemaining;
		// Whole hours, then two-digit minutes; 3 hours 5 minutes shows as 3:05.
		_timeRemaining.text = string.Format("{0:0}:{1:00}", (int)timeRemaining.TotalHours, timeRemaining.Minutes);
		
		var haveHistory = response.history != null && response.history.Length > 0;
		_groupHistory.SetActive(haveHistory);
		if (haveHistory)
		{
			var tr = _template.transform.parent;
			// Rows from an earlier load are removed by walking the parent's children backwards.
			// Only active children are destroyed, so inactive ones survive.
			for (var i = tr.childCount - 1; i >= 0; i--)
			{
				var child = tr.GetChild(i).gameObject;
				if (child.activeSelf)
					Destroy(child);
			}

			foreach (var version in response.history)
			{
				// The template's own texts are written first and Instantiate then copies them, so
				// each row keeps its version's values.
				var dt = version.DateUTC;
				_templateDate.text = dt.ToString("d/M");
				_templateName.text = LocalizationManager.GetTermTranslation($"Laws/{version.bonus_id}/Title");
				_templatePower.text = new FastBigNumber(version.power).MoneyFormat(false);
				
				var row = Instantiate(_template);
				row.transform.SetParent(tr);
				row.transform.localScale = Vector3.one;
				row.transform.SetAsLastSibling();
				row.SetActive(true);
			}
			
			_scroll.ProcessDelayed();
		}
		
		// The container is reset to the top and marked for rebuild. The coroutine waits one frame
		// so the rebuilt size can be read.
		_container.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		var panelRect = GetComponent<RectTransform>();
		var containerRect = _container.GetComponent<RectTransform>();
		LayoutRebuilder.MarkLayoutForRebuild(containerRect);

		yield return null;
		
		_groupHistoryHeight.ProcessDelayed();
		
		// The panel height follows the container height plus a fixed 239 units.
		var height = containerRect.sizeDelta.y + 239f;
		panelRect.sizeDelta = new Vector2(panelRect.sizeDelta.x, height);
		
		// The wait indicator is removed and the content shown and made interactive only at this
		// point.
		_wait.DOKill();
		_wait.gameObject.SetActive(false);
		_content.alpha = 1;
		_content.interactable = true;
	}
}
