/*
 * A popup that fades in on Show and closes itself ten seconds after being enabled. Close fades it
 * out over a second, deactivates it and asks ConcilPopupQueue for the next message.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class DisableTimer : MonoBehaviour
{
	private CanvasGroup _canvasGroup;

	private GameObject _go;

	public bool Active
	{
		get
		{
			return _go.activeSelf;
		}
	}

	private void Awake()
	{
		_canvasGroup = GetComponent<CanvasGroup>();
		_go = base.gameObject;
		_go.SetActive(false);
	}

	private void OnEnable()
	{
		// Enabling again restarts the ten-second timer from zero.
		StopAllCoroutines();
		StartCoroutine(Delay());
	}

	private IEnumerator Delay()
	{
		yield return new WaitForSeconds(10f);
		Close();
	}

	public void Close()
	{
		// Stops the timer so a manual close is not followed by a second one.
		StopAllCoroutines();
		_canvasGroup.DOFade(0f, 1f).OnComplete(delegate
		{
			_go.SetActive(false);
			ConcilPopupQueue.ShowNext();
		});
	}

	public void Show()
	{
		_canvasGroup.alpha = 0f;
		_go.SetActive(true);
		_canvasGroup.DOFade(1f, 1f);
	}
}
