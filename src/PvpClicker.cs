/*
 * Runs one timed PvP tapping round, either an attack (Init with attack data, no battle) or a
 * defense (Init with a battle and defense data). After the manager's countdown ends, SendTaps
 * sends the taps gained since the last send every tap interval, while Tap adds to TapCount and
 * animates the HQ. Update counts down to _endOfTaping, then sends the full total once as final and
 * hides the panel. The final callback shows results or closes the round, and every exit path puts
 * the popped HQ back through RestoreHq.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Object = UnityEngine.Object;

public class PvpClicker : MonoBehaviour
{
	/// <summary>
	/// Setting the count also refreshes the UI: in attack mode the label shows the raw count and
	/// the HQ stage follows it. In defense mode the label shows "count/tap_attack", the slider
	/// shows the ratio, and the stage follows what is left. Example: tap_attack 400 and count 100
	/// give "100/400", a value of 0.25, 300 left, and so HQ50.
	/// </summary>
	public int TapCount
	{
		get { return _tapCount;}
		set
		{
			_tapCount = value;
			if (_battle == null)
			{
				_curText.text = _tapCount.ToString();
				SetHQ(_tapCount);
			}
			else
			{
				_curText.text = string.Format("{0}/{1}", _tapCount, _battle.tap_attack);
				_progres.value = (float) _tapCount/_battle.tap_attack;
				var hp = _battle.tap_attack - _tapCount;
				SetHQ(hp);
			}
		}
	}

	public ParticleSystem BombParticleSystem { get { return _bombParticleSystem; } }

	/// <summary>
	/// Skips work only when both the stage and the lower-cased city code match the last call. Entry
	/// 0 of _hqDatas is the fallback, and entries from 1 up are checked in order for the code. A
	/// folder's sprites are loaded only when the folder changes, and the stage's integer value
	/// indexes the loaded array, so each folder needs at least four sprites.
	/// </summary>
	public void SetHQ(HqStages stage)
	{
		if (_curStage == stage && _curHqCountry == PvpCity.IsoCode.ToLower()) return;
		_curStage = stage;
		_curHqCountry = PvpCity.IsoCode.ToLower();

		var item = _hqDatas[0];

		for (var i = 1; i < _hqDatas.Length; i++)
		{
			_hqDatas[i].Init();
			// The city code is lower-cased before the lookup, so Codes entries only match when
			// they are written in lower case.
			if (!_hqDatas[i].CountryIsoCodes.Contains(PvpCity.IsoCode.ToLower())) continue;
			item = _hqDatas[i];
			break;
		}

		var folder = string.Format("HQ/{0}", item.Folder);

		if (folder != _lastHqFolder)
		{
			_lastHqFolder = folder;
			_lastHqSprites = Resources.LoadAll<Sprite>(folder);
			Resources.UnloadUnusedAssets();
		}

		_hqImage.sprite = _lastHqSprites[(int) stage];
	}

	/// <summary>
	/// Thresholds are checked from the highest down: 500 or more gives HQ25, 300 to 499 gives HQ50,
	/// 150 to 299 gives HQ75, and anything lower, including negatives, gives HQ100. Example: 320
	/// gives HQ50.
	/// </summary>
	public void SetHQ(int tapCount)
	{
		if (tapCount >= 500)
		{
			SetHQ(HqStages.HQ25);
			return;
		}

		if (tapCount >= 300)
		{
			SetHQ(HqStages.HQ50);
			return;
		}

		if (tapCount >= 150)
		{
			SetHQ(HqStages.HQ75);
			return;
		}

		SetHQ(HqStages.HQ100);
	}

	public void Init(ServerResponsePvpAttackRaw.Data param)
	{
		SetHQ(HqStages.HQ100);

		PvpManager.Instance.CenterCity();

		_tapParticleSystem.Clear();
		_tapParticleSystemHealth.Clear();

		_icon.sprite = _iconAttack;

		_battle = null;

		_battleId = param.battle_id;
		_tapInterval = param.tap_interval;

		_tapPeriod = param.tap_period;
		// The round's end is set when Init runs, so the countdown before the attack uses up part
		// of the period plus the three extra seconds.
		_endOfTaping = CoreExtensions.Now + TimeSpan.FromSeconds(_tapPeriod + 3);
		TapCount = 0;
		_timeProgress.value = 0.0f;
		_timer.text = TimeSpan.FromSeconds(_tapPeriod).TotalSeconds.ToString("F1");

		_progres.value = 0;
		_progres.gameObject.SetActive(false);

		// Stopping first keeps a coroutine from an earlier round from sending taps under the new
		// battle id.
		StopAllCoroutines();
		StartCoroutine(SendTaps());
	}

	public void Init(ServerResponsePvpInfoRaw.Battle battle, ServerResponsePvpDefenseRaw def)
	{
		SetHQ(battle.tap_attack);

		PvpManager.Instance.CenterCity();

		_tapParticleSystem.Clear();
		_tapParticleSystemHealth.Clear();

		_icon.sprite = _iconDefense;

		_battle = battle;

		_battleId = battle.id;
		_tapInterval = def.data.tap_interval;

		_tapPeriod = def.data.tap_period;
		_endOfTaping = CoreExtensions.Now + TimeSpan.FromSeconds(_tapPeriod + 3);
		TapCount = 0;
		_timeProgress.value = 0.0f;
		_timer.text = TimeSpan.FromSeconds(_tapPeriod).TotalSeconds.ToString("F1");

		_progres.value = 0;
		_progres.gameObject.SetActive(true);

		StopAllCoroutines();
		StartCoroutine(SendTaps());
	}

	/// <summary>
	/// Each send carries only the difference since the previous send. Example: a total of 12 at the
	/// first send and 20 at the second sends 12, then 8. When the interval is zero, it sends once
	/// per whole tap period. The loop also ends if Update has cleared _timerRunning during a wait.
	/// </summary>
	private IEnumerator SendTaps()
	{
		do { yield return null; }
		while(PvpManager.Instance.CountDownBeforeAttack > 0);

		PopHq();

		_timerRunning = true;
		var delay = _tapInterval;
		if (delay == 0)
		{
			delay = _tapPeriod;
		}

		int lastTapCount = 0;
		
		do
		{
			yield return new WaitForSeconds(delay);
			if (!_timerRunning)
			{
				yield break;
			}

			if (PvpManager.Instance.IsTournament)
			{
				// The boosts are copied before the list is cleared, so each boost goes out in only
				// one interim tournament send.
				var boosts = PvpManager.Instance.UsedBoostsFromLastSend.ToArray();
				PvpManager.Instance.UsedBoostsFromLastSend.Clear();
				ServerApi.TournamentTap(_battleId, TapCount - lastTapCount, false, boosts, TournamentTapCallback);
			}
			else
			{
				ServerApi.PvpTap(_battleId, TapCount - lastTapCount, false, PvpTapCallback);
			}

			lastTapCount = TapCount;
			if (_battle == null)
			{
				PvpEmoji.ShowRandom();
			}

		} while (CoreExtensions.Now <= _endOfTaping);
	}

	/// <summary>
	/// Reuses the PvP error handling with only the errors copied over.
	/// </summary>
	private void TournamentTapCallback(ServerResponseTournamentTapRaw response)
	{
		PvpTapCallback(new ServerResponsePvpTapRaw {errors = response.errors});
	}

	/// <summary>
	/// Returns silently unless there is a cheating code or a non-empty codes array. E206 in attack
	/// mode refunds the attack cost, except during the tutorial click or in a tournament, then
	/// closes and shows the delay message. E205 as the cheating code only closes.
	/// </summary>
	private void PvpTapCallback(ServerResponsePvpTapRaw response)
	{
		if (response == null)
		{
			return;
		}

		if (response.errors == null)
		{
			return;
		}

		if (string.IsNullOrEmpty(response.errors.cheating))
		{
			if (response.errors.codes == null)
			{
				return;
			}

			if (response.errors.codes.Length == 0)
			{
				return;
			}
		}
		
		if (response.errors.codes != null && response.errors.codes.ContainsExt("E206") && _battle == null)
		{
			if (!PvpTutorialManager.IsTutorAttackClickedNow && !PvpManager.Instance.IsTournament)
			{
				Game.Storage.Crystals += (uint) PvpManager.Instance.AttackCost;
			}
			PvpTutorialManager.IsTutorAttackClickedNow = false;

			EventManager.OnCrystalsChanged();
			Game.Storage.Save();

			Close();
			PvpManager.Instance.MessageBox.Init("Map/AtackDelay/Title", "Map/AtackDelay/Info", null, null,
				"Map/AtackDelay/OK", i => { Close(); });

			PvpManager.Instance.UpdatePvpInfo(false, false);
		}
		else if (response.errors.cheating != null && response.errors.cheating == "E205")
		{
			Close();
		}
	}

	private void Update()
	{
		if (PvpManager.Instance.CountDownBeforeAttack > 0)
		return;
		// The slider value can go above one while the extra three seconds remain. Unity's Slider
		// keeps it within its range.
		var secondsLeft = (float)(_endOfTaping - CoreExtensions.Now).TotalSeconds;
		_timeProgress.value = secondsLeft / _tapPeriod;
		_timer.text = Mathf.Max(secondsLeft, 0).ToString("F1");

		if (secondsLeft <= 0)
		{
			_timerRunning = false;
			PanelManager.WaitPanel(true);

			if (PvpManager.Instance.IsTournament)
			{
				// The final send carries the whole total rather than a difference, together with
				// every boost used in the round.
				ServerApi.TournamentTap(_battleId, TapCount, true, PvpManager.Instance.UsedBoosts.ToArray(), TournamentTapFinalCallback);
			}
			else
			{
				ServerApi.PvpTap(_battleId, TapCount, true, PvpTapFinalCallback);
			}
			// Turning the object off stops Update, so the final request goes out only once.
			gameObject.SetActive(false);
			RestoreHq();
			if (_battle != null && _battle.type == ServerResponsePvpInfoRaw.BattleType.defense)
			{
				PvpManager.Instance.DefenseTimer.Hide();
			}
		}
	}

    [UsedImplicitly]
	public void Tap()
	{
		if (PvpManager.Instance.CountDownBeforeAttack > 0) return;
		if (!_timerRunning) return;
		TapCount ++;

		var xBoost = PvpManager.Instance.BoostManager.GetBoost("x");
		if (xBoost != null && xBoost.Activated)
		{
			TapCount += xBoost.BoostPower - 1;
		}

		if (_hqPunch != null)
		{
			// The previous punch is finished before a new one starts, so the scale returns to rest
			// and punches do not stack.
			_hqPunch.Kill(true);
		}
		_hqPunch = _hq.DOPunchScale(Vector3.one * 0.08f, 0.5f, 10);

		if (_battle == null)
		{
			_tapParticleSystem.Emit(UnityEngine.Random.Range(5, 10));
		}
		else
		{
			_tapParticleSystemHealth.Emit(UnityEngine.Random.Range(1, 3));			
		}
	}

	/// <summary>
	/// Clears attack state and the wait panel before looking at the response. A null or error
	/// response only logs and closes. Otherwise it stores the tournament table and shows the win or
	/// loss panel.
	/// </summary>
	private void TournamentTapFinalCallback(ServerResponseTournamentTapRaw tapFinal)
	{
		PvpManager.Instance.PvpState = PvpManager.State.Idle;
		PvpManager.Instance.PvpCity.SetToLocal();
		PvpTutorialManager.IsTutorAttackClickedNow = false;

		PanelManager.WaitPanel(false);
		RestoreHq();

		if (tapFinal == null || tapFinal.errors != null)
		{
			if (tapFinal == null)
			{
				Logger.Info("<color=yellow>[Server][PvP] Can not attack! ({0})</color>", "NULL");
			}
			else
			{
				Logger.Info("<color=yellow>[Server][PvP] Can not attack! ({0})</color>", tapFinal.errors.AgregateErrors());
			}
			Close();
			return;
		}

		GoogleAchievementsController.ReportBully();

		if (tapFinal.data.response != null)
		{
			TournamentBattleResults.Response = tapFinal.data.response;
		}

		PvpManager.Instance.PvpInfo.tournament.table = tapFinal.data.table;

		_tournamentBattleResults.Show(tapFinal.data.win);
	}

	/// <summary>
	/// Attack results wait for the message box button, which calls OnClose. Any other battle type
	/// goes to OnClose at once with button 0.
	/// </summary>
	private void PvpTapFinalCallback(ServerResponsePvpTapRaw tapFinal)
	{
		PvpManager.Instance.PvpState = PvpManager.State.Idle;
		SetHQ(HqStages.HQ100);
		PvpTutorialManager.IsTutorAttackClickedNow = false;

		PanelManager.WaitPanel(false);
		RestoreHq();
		if (tapFinal == null || tapFinal.errors != null)
		{
			Logger.Info("<color=yellow>[Server][PvP] Can not attack! ({0})</color>", tapFinal != null ? tapFinal.errors.AgregateErrors() : "NULL");
			Close();
			return;
		}

		_battleEnd = tapFinal.data.battle;

		if (_battleEnd.type == ServerResponsePvpInfoRaw.BattleType.attack)
		{
			PvpManager.Instance.MessageBox.Init("Map/AtackEnd/Title", "Map/AtackEnd/Info", null, null, "Map/AtackEnd/OK", OnClose);
			GoogleAchievementsController.ReportBully();
		}
		else
		{
			OnClose(0);
		}
	}

	/// <summary>
	/// For a defense battle, its id is removed from LastShownBattleIds before the result list is
	/// shown.
	/// </summary>
	private void OnClose(int btn)
	{
		RestoreHq();

		if (_battleEnd.type == ServerResponsePvpInfoRaw.BattleType.defense)
		{
			Game.Storage.SaveData.LastShownBattleIds.Remove((uint) _battleEnd.id);
		}
		PvpManager.Instance.CancelAttack();
		PvpManager.Instance.ShowResults(new List<ServerResponsePvpInfoRaw.Battle>{_battleEnd});
		SetHQ(HqStages.HQ100);
	}

    [UsedImplicitly]
	public void Close()
	{
		// Closing is blocked during the countdown, and that includes the E206 path.
		if (PvpManager.Instance.CountDownBeforeAttack > 0) return;
		RestoreHq();
		StopAllCoroutines();
		gameObject.SetActive(false);
		PvpManager.Instance.PvpState = PvpManager.State.Idle;
		PvpManager.Instance.CancelAttack();
		SetHQ(HqStages.HQ100);
	}

	/// <summary>
	/// Moves the HQ under the first child as its first sibling, so the rest of that child's content
	/// is drawn over it. The returned meta is what RestoreHq uses to put it back.
	/// </summary>
	private void PopHq()
	{
		var parent = transform.GetChild(0) as RectTransform;
		_rectMeta = _hq.Pop(parent);
		_rectMeta.Self.SetAsFirstSibling();
	}

	/// <summary>
	/// Finishes the punch tween before restoring. Setting _rectMeta to null makes any later call do
	/// nothing.
	/// </summary>
	private void RestoreHq()
	{
		if (_rectMeta != null)
		{
			_hqPunch.Complete();
			_rectMeta.Restore();
		}
		_rectMeta = null;
	}

	[Serializable]
	public class HqData
	{
		[HideInInspector]
		public List<string> CountryIsoCodes;
		public string Codes;
		public string Folder;
		private bool _inited;

		public void Init()
		{
			if (_inited) return;
			// The list is built only once, on first use. Commas split the codes, and empty entries
			// such as those from ",," are dropped.
			CountryIsoCodes = new List<string>(Codes.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
			_inited = true;
		}
	}

	public enum HqStages
	{
		HQ100 = 0,
		HQ75 = 1,
		HQ50 = 2,
		HQ25 = 3,
	}

	private ServerResponsePvpInfoRaw.Battle _battleEnd;

	private RectMeta _rectMeta;

	private int _battleId;
	private int _tapInterval;
	private int _tapPeriod;

	private int _tapCount;
	private bool _timerRunning;
	private DateTime _endOfTaping;
	private ServerResponsePvpInfoRaw.Battle _battle;
	private Tweener _hqPunch;

	[SerializeField] private Text _timer;
	[SerializeField] private Text _curText;
	[SerializeField] private Slider _progres;
	[SerializeField] private Slider _timeProgress;

	[SerializeField] private Image _icon;
	[SerializeField] private Sprite _iconDefense;
	[SerializeField] private Sprite _iconAttack;

	[SerializeField] private ParticleSystem _tapParticleSystem;
	[SerializeField] private ParticleSystem _tapParticleSystemHealth;
	[SerializeField] private ParticleSystem _bombParticleSystem;

	[SerializeField] private RectTransform _hq;
	[SerializeField] private Image _hqImage;
	[SerializeField] private TournamentBattleResults _tournamentBattleResults;
	[SerializeField] private HqData[] _hqDatas;

	private string _lastHqFolder = string.Empty;
	private Sprite[] _lastHqSprites;

	/// <summary>
	/// Starts at -1, which matches no stage, so the first SetHQ call always loads a sprite.
	/// </summary>
	private HqStages _curStage = HqStages.HQ100 - 1;
	private string _curHqCountry = string.Empty;
}
