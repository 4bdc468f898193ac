/*
 * Shows three texts as a staggered fade-in, hold and fade-out, then hides them again. The static
 * Animate call finds the scene's controller and drives it through DOTween sequences built by
 * AnimateText.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TapOnScreenController : MonoBehaviour
{
	[SerializeField] private Text _text1;
	[SerializeField] private Text _text2;
	[SerializeField] private Text _text3;


	private void Awake()
	{
		_text1.gameObject.SetActive(false);
		_text2.gameObject.SetActive(false);
		_text3.gameObject.SetActive(false);
	}

	public static void Animate()
	{
		var controller = FindObjectOfType<TapOnScreenController>();

		// Alpha is zeroed before the texts are activated, so they start invisible and do not flash
		// at full opacity.
		controller._text1.SetAlpha(0);
		controller._text2.SetAlpha(0);
		controller._text3.SetAlpha(0);

		controller._text1.gameObject.SetActive(true);
		controller._text2.gameObject.SetActive(true);
		controller._text3.gameObject.SetActive(true);
		AnimateText(controller._text1, 0, .9f);
		AnimateText(controller._text2, .2f, .9f);
		// The third text starts last and finishes last (0.4 + 0.4 + 0.9 + 0.4 = 2.1 s), so its
		// completion hides all three.
		AnimateText(controller._text3, .4f, .9f).OnComplete(() =>
		{
			controller._text1.gameObject.SetActive(false);
			controller._text2.gameObject.SetActive(false);
			controller._text3.gameObject.SetActive(false);
		});
	}


	/// <summary>
	/// Runs the delay, a 0.4 s fade-in, the hold, then a 0.4 s fade-out.
	/// </summary>
	private static Sequence AnimateText(Text text, float delay, float holdTime)
	{
		var seq = DOTween.Sequence();
		seq.AppendInterval(delay);
		seq.Append(DOTween.ToAlpha(() => text.color, c => text.color = c, 1, .4f).SetEase(Ease.InCubic));
		seq.AppendInterval(holdTime);
		seq.Append(DOTween.ToAlpha(() => text.color, c => text.color = c, 0, .4f).SetEase(Ease.InCubic));
		return seq;
	}
}
