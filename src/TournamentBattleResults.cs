/*
 * Fills the tournament battle results panel with both sides' boosts, damage, avatar, nickname and
 * flag, then holds the outcome back behind a spinner. Show reads the static Response and Player,
 * so both must be set before it is called. Show starts the Wait coroutine, which after the
 * server-given delay reveals the enemy block, enables the buttons and switches the caption and
 * background to win or lose. Close hides the panel and hands the stored result to the tournament
 * table animation.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

public class TournamentBattleResults : MonoBehaviour
{
	/// <summary>
	/// Inactive template whose clones list the player's own boosts; Clear skips inactive children,
	/// so it survives every refresh.
	/// </summary>
	[SerializeField] private TournamentBoostBase _templateYou;
	[SerializeField] private TournamentBoostBase _templateEnemy;
	[SerializeField] private Panel _panel;
	[SerializeField] private Text _youDamage;
	[SerializeField] private Text _enemyDamage;
	[SerializeField] private Text _buttonText;
	[SerializeField] private GameObject _enemyBlock;
	[SerializeField] private GameObject _spinner;
	[SerializeField] private Button _button;
	[SerializeField] private Button _button2;
	[SerializeField] private TournamentTableView _tournamentTable;
	[SerializeField] private Image _avatarSelf;
	[SerializeField] private Image _avatarEnemy;
	[SerializeField] private Image _flagSelf;
	[SerializeField] private Image _flagEnemy;
	[SerializeField] private Text _nickSelf;
	[SerializeField] private Text _nickEnemy;
	
	[SerializeField] private Sprite _man;
	[SerializeField] private Sprite _woman;
	
	[SerializeField] private Sprite _bkgCommon;
	[SerializeField] private Sprite _bkgWin;
	[SerializeField] private Sprite _bkgLoose;
	[SerializeField] private Image _selfBkg;

	/// <summary>
	/// Outcome passed to Show, used again by Wait for the caption and background and by Close for
	/// the table animation.
	/// </summary>
	private bool _win;
	
	
	
	/// <summary>
	/// Server reply for the battle; Show reads its boosts, damage and delay.
	/// </summary>
	public static ServerResponseTournamentTapRaw.Response Response { get; set; }

	public static ServerResponseTournamentInfoRaw.Player Player { get; set; }
	
	public void Show(bool win)
	{
		_win = win;
		// The caption says to wait until the Wait coroutine replaces it with the win or lose text.
		_buttonText.text = LocalizationManager.GetTermTranslation("Map/Tournament/Results/BtnWait");
		_panel.Show();
		Clear(_templateEnemy.transform.parent);
		Fill(_templateEnemy,Response.boosts);
		_enemyDamage.text = Response.damage.ToString("0");
		_avatarEnemy.sprite = Player.gender == ServerResponsePvpInfoRaw.Gender.m?_man:_woman;
		_nickEnemy.text = Player.name;
		_flagEnemy.sprite = Resources.Load<Sprite>("FlagsISO/"+Player.country);
		_enemyBlock.SetActive(false);
		_button.interactable = false;
		_button2.interactable = false;
		_spinner.SetActive(true);
		var spinnerTransform = (RectTransform)_spinner.transform;
		// Kills earlier tweens on the spinner so a repeated Show does not stack a second spin.
		spinnerTransform.DOKill();
		spinnerTransform.Spin(1,2);
		// Delay is in seconds; until it elapses the enemy block is hidden and both buttons stay
		// disabled.
		StartCoroutine(Wait(Response.delay));
		Clear(_templateYou.transform.parent);
		// Codes such as "b3" that the player used in this battle, collected by
		// TournamentBoostBase.Use.
		Fill(_templateYou,PvpManager.Instance.UsedBoosts.ToArray());
		_youDamage.text = PvpManager.Instance.Clicker.TapCount.ToString("0");
		_avatarSelf.sprite = Game.Storage.SaveData.PlayerType == Storage.Data.PlayerGenderAndRace.Man?_man:_woman;
		_nickSelf.text = Game.Storage.SaveData.PlayerName;
		_flagSelf.sprite = Resources.Load<Sprite>("FlagsISO/"+Game.Storage.SaveData.CountryCode);
		_selfBkg.sprite = _bkgCommon;
	}

	IEnumerator Wait(int delay)
	{
		yield return new WaitForSeconds(delay);
		_enemyBlock.SetActive(true);
		_button.interactable = true;
		_button2.interactable = true;
		_spinner.SetActive(false);
		_buttonText.text = _win
			? LocalizationManager.GetTermTranslation("Map/Tournament/Results/YouWin")
			: LocalizationManager.GetTermTranslation("Map/Tournament/Results/YouLose");
		_selfBkg.sprite = _win?_bkgWin:_bkgLoose;
	}
	
	/// <summary>
	/// Groups equal boost codes and adds one active clone per distinct code with its count, e.g.
	/// ["b3","b3","x2"] gives a "b3" item with 2 and an "x2" item with 1. Null or empty input adds
	/// nothing.
	/// </summary>
	private void Fill(TournamentBoostBase template, [CanBeNull] string[] boosts)
	{
		if (boosts == null || boosts.Length == 0) return;
		
		var boostCounts = new Dictionary<string, int>(3);

		for (var i = 0; i < boosts.Length; i++)
		{
			if(boostCounts.ContainsKey(boosts[i]))
				boostCounts[boosts[i]] += 1;
			else
			{
				boostCounts.Add(boosts[i],1);
			}
		}

		var parent = template.transform.parent;
		
		foreach (var pair in boostCounts)
		{
			var go = Instantiate(template.gameObject);
			var item = go.GetComponent<TournamentBoostBase>();
			var goTransform = go.transform;
			goTransform.SetParent(parent);
			goTransform.localScale = Vector3.one;
			// Each new clone goes before all existing siblings, so later clones appear above
			// earlier ones.
			goTransform.SetAsFirstSibling();
			go.SetActive(true);
			item.Init(pair.Key,pair.Value);
		}
		
	}
	/// <summary>
	/// Walks backwards and destroys only active children, which removes earlier clones but keeps
	/// the inactive template.
	/// </summary>
	private void Clear(Transform parent)
	{
		for (var i = parent.childCount - 1; i >= 0; i--)
		{
			var child = parent.GetChild(i).gameObject;
			if (!child.activeSelf) continue;
			Destroy(child);
		}
	}

	
	[UsedImplicitly]
	public void Close()
	{
		this.GetComponentInParent<Panel>().Hide();
		// The table animation receives the result stored by Show.
		_tournamentTable.ShowAndAnimate(_win);
	}

}
