/*
 * Shows the tournament summary on the map button: the player's place, league and time left. A
 * coroutine refreshes it once a second and keeps the button invisible and unclickable until
 * PvpManager holds tournament info. When the end time has passed it shows zero and asks PvpManager
 * to update the info.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class TournamentButton : MonoBehaviour
{
	[SerializeField] private Text _timerToLeagueEnd;
	[SerializeField] private Text _league;
	[SerializeField] private Text _position;
	[SerializeField] private CanvasGroup _canvasGroup;

	private void OnEnable()
	{
		_canvasGroup.alpha = 0;
		_canvasGroup.blocksRaycasts = false;
		StopAllCoroutines();
		StartCoroutine(TimerUpdater());
	}

	private IEnumerator TimerUpdater()
	{
		while (true)
		{
			if (PvpManager.Instance != null && PvpManager.Instance.PvpInfo != null && PvpManager.Instance.PvpInfo.tournament!=null)
			{
				_canvasGroup.alpha = 1;
				_canvasGroup.blocksRaycasts = true;
				// Without a profile summary the table length, the last place, is shown; otherwise
				// the 1-based index of the row marked as the player.
				if (ServerApi.SelfProfileSummary == null)
				{
				  _position.text = PvpManager.Instance.PvpInfo.tournament.table.Length.ToString("0");
				}
				else
				{
				  for (int i = 0; i < PvpManager.Instance.PvpInfo.tournament.table.Length; i++)
				  {
				    if(!PvpManager.Instance.PvpInfo.tournament.table[i].you)continue;
				      _position.text = (i+1).ToString("0");
				    break;
				  }
				}


				var term = LocalizationManager.GetTermTranslation("Map/Tournament/League");
				// Turns escape sequences in the translated text into real characters before
				// formatting the level in.
				term = Regex.Unescape(term);
				_league.text = string.Format(term, PvpManager.Instance.PvpInfo.tournament.level);
				var left = PvpManager.Instance.PvpInfo.tournament.EndTime - CoreExtensions.UnbiasedNowServer;
				if (left.TotalSeconds <= 0)
				{
          
					_timerToLeagueEnd.text = TimeSpan.Zero.ToProgressTime();
					// Requested on every tick while EndTime stays in the past.
					PvpManager.Instance.UpdatePvpInfo(false);
				}
				else
				{
				  _timerToLeagueEnd.text = left.ToProgressTime();
				}
			}
			yield return new WaitForSeconds(1);
		}
	}
}
