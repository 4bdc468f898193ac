/*
 * Shows the council winner. Enabling hides the content behind a spinner and requests the winner
 * from the server. The reply fills the row and bonus text, stops the spinner and reveals the
 * content.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ConcilWin : MonoBehaviour
{
	[SerializeField]
	private ConcilRatingListItem _item;

	[SerializeField]
	private Text _bonus;

	[SerializeField]
	private CanvasGroup _content;

	[SerializeField]
	private RectTransform _wait;

	private void OnEnable()
	{
		_wait.gameObject.SetActive(true);
		_wait.Spin(1, 2f);
		_content.alpha = 0f;
		_content.interactable = false;
		Init();
	}

	/// <summary>
	/// Disabling kills the spin and returns to the waiting state, so the next enable starts hidden.
	/// </summary>
	private void OnDisable()
	{
		_wait.DOKill();
		_wait.gameObject.SetActive(true);
		_content.alpha = 0f;
		_content.interactable = false;
	}

	private void Init()
	{
		ServerApi.ConcilGetWin(OnVotingReceived);
	}

	private void OnVotingReceived(ServerResponseOffers.ServerResponseConcilWin response)
	{
		_item.Init(response.Winner.IsoCode, response.Winner.Power, -1, 0, float.MinValue);
		_bonus.text = response.Bonus;
		_wait.DOKill();
		_wait.gameObject.SetActive(false);
		_content.alpha = 1f;
		_content.interactable = true;
	}
}
