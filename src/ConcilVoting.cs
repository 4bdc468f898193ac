/*
 * Drives the council voting panel. OnVotingReceived fills the country rows from the server's vote
 * list and sets the power and countdown labels. OnEnable picks the info text from the saved vote
 * and council id. VoteFor asks for confirmation, sends the vote and then rebuilds the info text.
 * Update refreshes the countdown every frame.
 */
#define USE_LOGS

using System;
using DG.Tweening;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class ConcilVoting : MonoBehaviour
{
	[SerializeField]
	private ConcilRatingListItem[] _items;

	[SerializeField]
	private Text _timeToVoting;

	[SerializeField]
	private Text _curPower;

	[SerializeField]
	private Text _text;

	[SerializeField]
	private Toggle _coucilToggle;

	private string _country;

	/// <summary>
	/// Counts down to one day after the council's UTC start, taken as local time, against server
	/// time. It is zero without council info and negative once that day has passed.
	/// </summary>
	public static TimeSpan TimeRemaining
	{
		get
		{
			if (ConcilRating.ConcilInfo != null)
			{
				return ConcilRating.ConcilInfo.DateUTC.ToLocalTime().AddDays(1.0) - CoreExtensions.UnbiasedNowServer;
			}
			return TimeSpan.Zero;
		}
	}

	private void OnEnable()
	{
		// Three flags choose the text: whether the player's country or saved choice appears in the
		// vote list, whether the player's own country is listed for the council voted in, and
		// whether a vote counts as cast.
		bool voted = false;
		bool alreadyVotedFor = false;
		bool ownCountryListed = false;
		Storage.Data saveData = Game.Storage.SaveData;
		if (ConcilRating.ConcilInfo != null && ConcilRating.ConcilInfo.voting != null)
		{
			int id = ConcilRating.ConcilInfo.id;
			for (int i = 0; i < ConcilRating.ConcilInfo.voting.Length; i++)
			{
				// Matches when the player's own country is in the list, or when the saved choice
				// is listed and the saved vote belongs to this council id.
				if (ConcilRating.ConcilInfo.voting[i].iso == saveData.CountryCode || (ConcilRating.ConcilInfo.voting[i].iso == saveData.CouncilVoteFor && saveData.CouncilId == id))
				{
					alreadyVotedFor = true;
					break;
				}
			}
			for (int j = 0; j < ConcilRating.ConcilInfo.voting.Length; j++)
			{
				if (ConcilRating.ConcilInfo.voting[j].iso == saveData.CountryCode && saveData.CouncilId == id)
				{
					ownCountryListed = true;
					break;
				}
			}
			// A vote also counts when it went to the current ruler in this council, even if the
			// ruler is not in the vote list.
			voted = ConcilRating.ConcilInfo != null && (alreadyVotedFor || (Game.Storage.SaveData.CouncilVoteFor == ConcilRating.ConcilInfo.ruler.iso && Game.Storage.SaveData.CouncilId == ConcilRating.ConcilInfo.id));
		}
		// The name shown is the player's own country when it is listed, otherwise the country last
		// voted for.
		if (ownCountryListed)
		{
			_country = LocalizationManager.GetTermTranslation("Countries/" + saveData.CountryCode);
		}
		else
		{
			_country = LocalizationManager.GetTermTranslation("Countries/" + saveData.CouncilVoteFor);
		}
		// The voted text takes priority over the no-power text, which takes priority over the
		// plain invitation.
		if (voted)
		{
			string termTranslation = LocalizationManager.GetTermTranslation("Concil/Voting/InfoVoted");
			_text.text = string.Format(termTranslation, _country);
		}
		else if (Game.Storage.SaveData.Power == 0)
		{
			_text.text = LocalizationManager.GetTermTranslation("Concil/Voting/InfoNoPower");
		}
		else
		{
			_text.text = LocalizationManager.GetTermTranslation("Concil/Voting/Info");
		}
	}

	[UsedImplicitly]
	public void VoteFor(int idx)
	{
		// Rows that don't accept votes open that country's top players instead.
		if (!_items[idx].CanVote)
		{
			Game.Instance.ConcilRating.ShowTopPlayersForCountry(_items[idx].IsoCode, true);
			return;
		}
		_country = LocalizationManager.GetTermTranslation("Countries/" + _items[idx].IsoCode);
		MessageBox.Show(MessageBox.ViewType.Boss, "Concil/Ressurection/Title", string.Format(LocalizationManager.GetTermTranslation("Concil/Ressurection/Confirm"), Game.Storage.SaveData.Power, _country), "Msg/ConfirmExit/Yes", "Msg/ConfirmExit/No", null, delegate(int btn)
		{
			// Only button 1 of the confirmation sends the vote.
			if (btn == 1)
			{
				PanelManager.WaitPanel(true);
				Logger.Info("Voted for " + _items[idx].IsoCode);
				ServerApi.ConcilVote(_items[idx].IsoCode, delegate(bool success)
				{
					// OnEnable reruns whatever the result so the info text matches the save data.
					// _country was set before the dialog and fills the success message.
					OnEnable();
					PanelManager.WaitPanel(false);
					if (success)
					{
						MessageBox.Show(MessageBox.ViewType.Boss, "Concil/Ressurection/Title", string.Format(LocalizationManager.GetTermTranslation("Concil/Voting/Msg"), _country, Game.Storage.SaveData.Power), null, null, "OK");
						Game.Storage.SaveData.Statistics.AchievementVotesCount++;
						Game.Storage.Save(false);
					}
					else
					{
						MessageBox.Show(MessageBox.ViewType.Boss, "Concil/Ressurection/Title", "Concil/Voting/Error", null, null, "OK");
					}
					// The council toggle is switched off after both success and failure.
					_coucilToggle.isOn = false;
				});
			}
		});
	}

	public void OnVotingReceived(ServerResponseConcilInfoRawData.CountryVote[] response)
	{
		OnEnable();
		_curPower.text = (CoreExtensions.MoneyFormat(new BigNumber.FastBigNumber((long)Game.Storage.SaveData.Power), false));
		TimeSpan timeRemaining = TimeRemaining;
		// Hours are truncated total hours, so 25 h 7 min reads 25:07.
		_timeToVoting.text = $"{(int)timeRemaining.TotalHours:0}:{timeRemaining.Minutes:00}";
		// Total power sums every response entry, including entries beyond the number of rows.
		int totalPower = 0;
		for (int i = 0; i < response.Length; i++)
		{
			totalPower += response[i].power;
		}
		// Rows follow response order, so each rank is j + 1. With 3 entries and 5 rows, rows 0–2
		// show ranks 1–3 and rows 3–4 are hidden.
		for (int j = 0; j < _items.Length; j++)
		{
			if (response.Length > j)
			{
				_items[j].gameObject.SetActive(true);
				_items[j].Init(response[j].iso, response[j].power, j + 1, totalPower, response[j].reduction_factor);
			}
			else
			{
				_items[j].gameObject.SetActive(false);
			}
		}
	}

	private void Update()
	{
		TimeSpan timeRemaining = TimeRemaining;
		_timeToVoting.text = $"{(int)timeRemaining.TotalHours:0}:{timeRemaining.Minutes:00}";
	}
}
