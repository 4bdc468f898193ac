/*
 * Shows a short emoji bubble from a single scene instance reached through static methods.
 * ShowRandom does nothing while a bubble is visible or before a random 3 to 7 second cooldown has
 * passed. Show picks a sprite by Gender, mirrors the bubble to the left side when needed, slides
 * it 100 units outward, fades the icon in, holds it, and hides it.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

public class PvpEmoji : MonoBehaviour
{
	private static PvpEmoji _instance;

	[SerializeField] private Image _pif;
	[SerializeField] private Image _icon;
	[SerializeField] private Sprite[] _spritesMan;
	[SerializeField] private Sprite[] _spritesWoman;

	public static ServerResponsePvpRivalsRaw.Gender Gender { get; set; }

	private Vector2 _initPos;
	private RectTransform _rect;

	private void Awake()
	{
		// ShowRandom uses this static field, so it depends on Awake having already run.
		_instance = this;
		_rect = _pif.rectTransform;
		_initPos = _rect.anchoredPosition;
		_pif.gameObject.SetActive(false);
	}

	private float _delay;
	public static void ShowRandom()
	{
		if (_instance._pif.gameObject.activeSelf) return;
		if (_instance._delay > Time.time) return;
		_instance._delay = Time.time + Random.Range(3f, 7f);

		// The side is picked at random with about even odds: right when the roll is above 0.5,
		// otherwise left.
		_instance.Show(Random.Range(0f, 1f) > 0.5f);
	}

	private void Show(bool right, int icon = -1)
	{
		if (icon >= 0)
		{
			// Any Gender other than m uses the woman sprites.
			if (Gender == ServerResponsePvpRivalsRaw.Gender.m)
			{
				_icon.sprite = _spritesMan[icon];
			}
			else
			{
				_icon.sprite = _spritesWoman[icon];
			}
		}
		else
		{
			if (Gender == ServerResponsePvpRivalsRaw.Gender.m)
			{
				_icon.sprite = _spritesMan[Random.Range(0, _spritesMan.Length)];
			}
			else
			{
				_icon.sprite = _spritesWoman[Random.Range(0, _spritesWoman.Length)];
			}
		}

		var pos = _initPos;
		if (!right)
			pos.x *= -1;

		_rect.anchoredPosition = pos;
		_rect.localScale = right? Vector3.one : new Vector3(-1, 1, 1);

		_icon.SetAlpha(0);
		_pif.gameObject.SetActive(true);

		var shift = 100;
		if (!right) shift *= -1;

		_rect.DOMoveAnchoredX(pos.x + shift, 0.5f);

		var seq = DOTween.Sequence();
		seq.Append(_icon.DOFade(1, 0.5f));
		// The bubble stays two seconds after the 0.5 second fade, so it hides about 2.5 seconds
		// after it appears.
		seq.AppendInterval(2);
		seq.AppendCallback(() =>
		{
			_pif.gameObject.SetActive(false);
		});
	}

	public static void ShowRandom(bool isWinning)
	{
		if (_instance._pif.gameObject.activeSelf) return;
		if (_instance._delay > Time.time) return;
		_instance._delay = Time.time + Random.Range(3f, 7f);
		// The integer Range excludes its maximum, so a winning side gets icon 0 or 1 and a losing
		// side always gets 2. Both sprite arrays therefore need at least three entries.
		var icon = isWinning ? Random.Range(0, 2) : 2;
		_instance.Show(Random.Range(0f, 1f) > 0.5f, icon);
	}
}
