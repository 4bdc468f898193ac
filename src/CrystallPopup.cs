/*
 * A crystal counter that slides in from the right. Show moves it on screen, waits a second and
 * counts the number from the current crystal total up to that total plus cryCount, then optionally
 * slides out. Hide slides it out and deactivates it. Each call kills the previous slide sequence,
 * so only one runs. The count tween is tagged with this object so that a new Show can stop it.
 */
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class CrystallPopup : MonoBehaviour
{
	[SerializeField]
	private RectTransform _rect;

	[SerializeField]
	private Text _text;

	private Sequence _sequence;

	private bool _isOpen;

	private bool _isLabOpened;

	/// <summary>
	/// Set in Awake, so it refers to the most recently awakened popup.
	/// </summary>
	public static CrystallPopup Instance { get; private set; }

	private void Awake()
	{
		Instance = this;
		EventManager.CrystalsChanged += OnCrystalsChanged;
	}

	private void OnDestroy()
	{
		EventManager.CrystalsChanged -= OnCrystalsChanged;
	}

	private void OnCrystalsChanged()
	{
		// Crystal changes update the text only while _isLabOpened is set.
		if (_isLabOpened)
		{
			_text.text = Game.Storage.Crystals.ToString("0");
		}
	}

	[UsedImplicitly]
	public void OnLabOpened(bool isOpened)
	{
	}

	public void Hide()
	{
		if (_sequence == null)
		{
			_sequence = DOTween.Sequence();
		}
		else
		{
			_sequence.Kill();
			_sequence = DOTween.Sequence();
		}
		_sequence.Append(DOTween.To(() => _rect.anchoredPosition, delegate(Vector2 value)
		{
			_rect.anchoredPosition = value;
		}, Vector2.right * _rect.sizeDelta.x * 1.05f, 1f));
		_sequence.OnComplete(delegate
		{
			_rect.gameObject.SetActive(false);
			_isOpen = false;
		});
	}

	public void Show(uint cryCount, float time = -1f)
	{
		StopAllCoroutines();
		// Stops a count still running from an earlier Show.
		DOTween.Kill(this);
		// cryCount becomes the target total: with 50 crystals and cryCount 10, the number counts
		// from 50 to 60.
		cryCount += Game.Storage.Crystals;
		_text.text = Game.Storage.Crystals.ToString("0");
		// A closed popup first snaps off-screen; an open one slides in from where it is.
		if (!_isOpen)
		{
			_rect.anchoredPosition = Vector2.right * _rect.sizeDelta.x * 1.05f;
		}
		_rect.gameObject.SetActive(true);
		_isOpen = true;
		if (_sequence == null)
		{
			_sequence = DOTween.Sequence();
		}
		else
		{
			_sequence.Kill();
			_sequence = DOTween.Sequence();
		}
		_sequence.Append(DOTween.To(() => _rect.anchoredPosition, delegate(Vector2 value)
		{
			_rect.anchoredPosition = value;
		}, Vector2.zero, 0.5f));
		_sequence.AppendInterval(1f);
		_sequence.AppendCallback(delegate
		{
			uint shownCount = Game.Storage.Crystals;
			DOTween.To(() => shownCount, delegate(uint v)
			{
				shownCount = v;
				_text.text = shownCount.ToString("0");
			}, cryCount, 1f).SetId(this);
		});
		// Auto-hide is skipped when time is not positive (the default -1) or while the lab is
		// open.
		if (!(time > 0f) || _isLabOpened)
		{
			return;
		}
		_sequence.AppendInterval(time);
		_sequence.Append(DOTween.To(() => _rect.anchoredPosition, delegate(Vector2 value)
		{
			_rect.anchoredPosition = value;
		}, Vector2.right * _rect.sizeDelta.x * 1.05f, 1f));
		_sequence.OnComplete(delegate
		{
			_rect.gameObject.SetActive(false);
		});
	}

	private System.Collections.IEnumerator AnimateText(uint from, uint to)
	{
		uint i = from;
		while (i < to)
		{
			_text.text = i.ToString("0");
			yield return new WaitForSeconds(0.5f);
			i++;
		}
		_text.text = to.ToString("0");
	}
}
