/*
 * Shows one row of the tournament table and animates rank changes. Init fills rank, wins, name and
 * flag and chooses the background and attack button. Ranks 1 to 3 get their own badge, wins badge
 * and text colour; every other rank shares the fourth entry. Attack passes the row's player to
 * PvpManager.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

public class TournamentTableItem : MonoBehaviour
{
	[SerializeField] private GameObject _attackButton;
	[SerializeField] private Text _num;
	[SerializeField] private Text _nick;
	[SerializeField] private Text _wins;
	[SerializeField] private Image _badge;
	[SerializeField] private Image _flag;
	[SerializeField] private Image _bkg;
	[SerializeField] private Image _winsBadge;
	private ServerResponseTournamentInfoRaw.Player _player;
	public ServerResponseTournamentInfoRaw.Player Player { get { return _player; } }

	/// <summary>
	/// Index 0 to 2 belong to ranks 1 to 3, index 3 to all other ranks; the same holds for the wins
	/// badges and colours.
	/// </summary>
	[SerializeField] Sprite[] _badges = new Sprite[4];
	[SerializeField] Sprite[] _badgesWins = new Sprite[4];
	/// <summary>
	/// Index 0 for other players, 1 for the player's own row.
	/// </summary>
	[SerializeField] Sprite[] _bkgs = new Sprite[2];
	[SerializeField] Color[] _textColors = new Color[4];

	public void Init(ServerResponseTournamentInfoRaw.Player player, int rank)
	{
		_player = player;
		_num.text = rank.ToString("0");
		_wins.text = player.wins.ToString("0");
		_nick.text = player.name;
		_flag.sprite = Resources.Load<Sprite>("FlagsISO/"+player.country);
		if (!player.you)
		{
		  _bkg.sprite = _bkgs[0];
		  // Opponents with win status get no attack button; the player's own row never does.
		  _attackButton.SetActive(player.status!=ServerResponseTournamentInfoRaw.Status.win);
		}
	  else
	  {
		  _bkg.sprite = _bkgs[1];
      _attackButton.SetActive(false);
		}
		switch (rank)
		{
		  case 1:
		  case 2:
		  case 3:
		    _badge.sprite = _badges[rank - 1];
		    _winsBadge.sprite = _badgesWins[rank - 1];
		    _num.color = _textColors[rank - 1];
		    _wins.color = _textColors[rank - 1];
		    break;
		  default:
		    _badge.sprite = _badges[3];
		    _winsBadge.sprite = _badgesWins[3];
		    _num.color = _textColors[3];
		    _wins.color = _textColors[3];
		    break;
		}
	}

	[UsedImplicitly]
	public void Attack()
	{
		PvpManager.Instance.TournamentAttackPlayer(_player);
	}

	/// <summary>
	/// Applies the styles of the new rank at once, then plays a 2 s sequence: the badge grows to
	/// double size in 0.5 s, the number counts from the old to the new rank in 1 s, e.g. 5, 4, 3,
	/// 2, and the badge shrinks back in 0.5 s.
	/// </summary>
	public void AnimatePosition(int from, int to)
	{
		switch (to)
		{
			case 1:
			case 2:
			case 3:
				_badge.sprite = _badges[to - 1];
				_winsBadge.sprite = _badgesWins[to - 1];
				_num.color = _textColors[to - 1];
				_wins.color = _textColors[to - 1];
				break;
			default:
				_badge.sprite = _badges[3];
				_winsBadge.sprite = _badgesWins[3];
				_num.color = _textColors[3];
				_wins.color = _textColors[3];
				break;
		}

		var seq = DOTween.Sequence();
		seq.Append(_badge.rectTransform.DOScale(Vector3.one * 2, 0.5f));
		int val = from;
		seq.Append(DOTween.To(() => from, value => {
			val = value;
			_num.text = val.ToString("0"); }, to, 1));
		seq.Append(_badge.rectTransform.DOScale(Vector3.one, 0.5f));
	}
}
