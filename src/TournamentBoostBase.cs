/*
 * Drives one boost slot in a tournament battle: Init parses a code such as "a5" into a letter and
 * a power and sets the icon and count. Use spends one copy during the attack, starts the boost's
 * effect and records the code in PvpManager's used lists. "x" and "a" stay Activated with a
 * looping pulse until EndUse, and "a" also taps in a coroutine. "b" is one-shot: an icon copy
 * flies to the clicker's bomb particles and then adds the power to the tap count.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

public class TournamentBoostBase : MonoBehaviour
{
	[SerializeField] private Text _count;
	[SerializeField] private Image _icon;
	[SerializeField] private Image _activate;
	[SerializeField] private Sprite _bomb;
	[SerializeField] private Sprite _bombSelf;
	[SerializeField] private Sprite _autotap;
	[SerializeField] private Sprite _x2;


	[SerializeField] [Header("Animations")]
	private GameObject _animTemplate;

	private string _boost;
	/// <summary>
	/// Number parsed from the code, e.g. 5 for "a5"; autotap uses it as taps per second, the bomb
	/// as taps added.
	/// </summary>
	private int _boostPower;
	/// <summary>
	/// Copies left; Use decrements it and refuses at zero.
	/// </summary>
	private int _available;

	public bool Activated { get; private set; }

	public string Boost
	{
		get { return _boost; }
	}

	public int BoostPower
	{
		get { return _boostPower; }
	}

	[UsedImplicitly]
	public void Use()
	{
		// A boost can be used only during the Attacking state after the countdown, when it is not
		// already running and when copies remain.
		if (PvpManager.Instance.PvpState != PvpManager.State.Attacking)
			return;
		if (PvpManager.Instance.CountDownBeforeAttack > 0)
			return;
		if (Activated)
			return;
		if (_available == 0)
			return;
		_available--;
		_count.text = _available.ToString("0");
		switch (Boost)
		{
			case "x":
				Activated = true;
				UxEffect();
				break;
			case "a":
				Activated = true;
				StartCoroutine(Autotap());
				UxEffect();
				break;
			case "b":
				// Activated stays false for the bomb, so a second copy can be used at once and
				// UxEffect takes the flying branch.
				UxEffect(() => { PvpManager.Instance.Clicker.TapCount += BoostPower; });
				break;
		}
		// Code is rebuilt from letter and power, e.g. "b3", the same form Init parses.
		PvpManager.Instance.UsedBoosts.Add(_boost+_boostPower);
		PvpManager.Instance.UsedBoostsFromLastSend.Add(_boost+_boostPower);
	}

	/// <summary>
	/// Stops the autotap coroutine and the endless pulse started by Use for "x" and "a".
	/// </summary>
	public void EndUse()
	{
		Activated = false;
		StopAllCoroutines();
		_activate.rectTransform.DOKill();
		_activate.gameObject.SetActive(false);
	}

	private void UxEffect(Action animationEnd = null)
	{
		// Activated boosts pulse endlessly; otherwise the bomb flies to its particles, and any
		// other letter pulses twice and hides.
		_activate.rectTransform.localScale = Vector3.one*0.2f;
		if (!Activated)
		{
			if (Boost=="b")
			{
				var go = Instantiate(_animTemplate);
				go.SetActive(true);
				var image = go.GetComponent<Image>();
				image.sprite = _bombSelf;
				var bombTransform = (RectTransform)go.transform;
				bombTransform.SetParent(GetComponentInParent<Canvas>().transform);
				bombTransform.localScale = Vector3.one;
				bombTransform.position = _icon.transform.position;
				bombTransform.sizeDelta = _icon.rectTransform.sizeDelta;
				bombTransform.DOMove(PvpManager.Instance.Clicker.BombParticleSystem.transform.position, 0.3f)
					.OnComplete(() =>
					{
						// Restarts the particle effect when a previous bomb is still playing.
						if (PvpManager.Instance.Clicker.BombParticleSystem.isPlaying)
						{
							PvpManager.Instance.Clicker.BombParticleSystem.Stop(true);
						}
						PvpManager.Instance.Clicker.BombParticleSystem.Play(true);
						animationEnd();
						Destroy(go);
					});
			}
			else
			{
				_activate.gameObject.SetActive(true);
				_activate.rectTransform.DOScale(Vector3.one * 1.75f, 0.5f)
					.SetEase(Ease.InOutQuad)
					.SetLoops(2, LoopType.Yoyo)
					.OnComplete(() => _activate.gameObject.SetActive(false));
			}
		}
		else
		{
			_activate.gameObject.SetActive(true);
			_activate.rectTransform.DOScale(Vector3.one * 1.75f, 0.5f)
				.SetEase(Ease.InOutQuad)
				.SetLoops(-1, LoopType.Yoyo);
		}
	}

	private IEnumerator Autotap()
	{
		// Interval between taps, e.g. power 5 gives 0.2 s.
		var step = 1f/BoostPower;
		// Taps at least once, then repeats until EndUse clears Activated.
		do
		{
			PvpManager.Instance.Clicker.Tap();
			yield return new WaitForSeconds(step);
		} while (Activated);
	}

	public void Init(string boost, int count)
	{
		_available = count;
		// The match is not anchored; a code that does not fit letters followed by digits makes the
		// integer conversion throw.
		const string patternNumInEnd = "([a-zA-Z]+)(\\d+)";
		var regNumInEnd = new Regex(patternNumInEnd);
		var matchNumInEnd = regNumInEnd.Match(boost);
		_boost = matchNumInEnd.Groups[1].Value;
		_boostPower = Convert.ToInt32(matchNumInEnd.Groups[2].Value);
		switch (_boost)
		{
			case "x":
				_icon.sprite = _x2;
				break;
			case "a":
				_icon.sprite = _autotap;
				break;
			case "b":
				_icon.sprite = _bomb;
				break;
			default:
				// Any letter other than "x", "a" or "b" is rejected.
				throw new ArgumentOutOfRangeException();
		}
		_count.text = count.ToString("0");
	}
}
