// Stand-in for DOTween (DG.Tweening), written from the game's calls.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	/// <summary>The shortcut tweens the game calls; each targets the object it is called on (DOKill finds it).</summary>
	public static class ShortcutExtensions
	{
		static T On<T>(this T t, object target) where T : Tween { t.target = target; return t; }

		// Transform
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
			=> DOTween.To(() => target.position, v => target.position = v, endValue, duration).On(target);
		/// <summary>
		/// In this stub the snapping argument of every move, anchor and size tween is ignored and
		/// values are never rounded, unlike DOTween, which snaps them to whole numbers when
		/// snapping is true.
		/// </summary>
		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
			=> DOTween.To(() => target.localPosition, v => target.localPosition = v, endValue, duration).On(target);
		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
			=> DOTween.To(() => target.localPosition.x, v => { var p = target.localPosition; p.x = v; target.localPosition = p; }, endValue, duration).On(target);
		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
			=> DOTween.To(() => target.localPosition.y, v => { var p = target.localPosition; p.y = v; target.localPosition = p; }, endValue, duration).On(target);
		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
			=> DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration).On(target);
		public static Tweener DOScale(this Transform target, float endValue, float duration)
			=> target.DOScale(new Vector3(endValue, endValue, endValue), duration);

		/// <summary>Turns the local Euler angles to the end ones, each axis the short way round.</summary>
		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			// The rotate mode is ignored here: each axis always turns the short way, at most 180
			// degrees, unlike DOTween, where FastBeyond360 and the axis-add modes can turn further
			// or about other axes.
			Vector3 end = endValue;
			return DOTween.Make(() => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), end, duration,
				(a, b, t) => a + Shortest(a, b) * t, (a, b) => Shortest(a, b).magnitude).On(target);
		}

		static Vector3 Shortest(Vector3 a, Vector3 b) => new Vector3(Delta(a.x, b.x), Delta(a.y, b.y), Delta(a.z, b.z));
		static float Delta(float a, float b) { float d = (b - a) % 360f; if (d > 180f) d -= 360f; if (d < -180f) d += 360f; return d; }

		/// <summary>Shakes around the start (strength falls off as it ends) and comes back to it.</summary>
		static Vector3 Shake(Vector3 strength, int vibrato, float t, bool fadeOut)
		{
			// Shakes here are fixed sine and cosine waves and the randomness argument is ignored,
			// so the same call always moves the same way, unlike DOTween, which picks random
			// directions.
			float s = (float)Math.Sin(t * Math.PI * 2 * Math.Max(1, vibrato)) * (fadeOut ? 1f - t : 1f);
			float c = (float)Math.Cos(t * Math.PI * 2 * Math.Max(1, vibrato) * 0.7) * (fadeOut ? 1f - t : 1f);
			return new Vector3(strength.x * s, strength.y * c, strength.z * s);
		}

		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
			=> target.DOShakePosition(duration, new Vector3(strength, strength, 0f), vibrato, randomness, snapping, fadeOut);
		public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
			=> DOTween.Wobble(target, () => target.localPosition, v => target.localPosition = v, duration, t => Shake(strength, vibrato, t, fadeOut));
		public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
			=> DOTween.Wobble(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), duration, t => Shake(strength, vibrato, t, fadeOut));
		public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
			=> target.DOShakeScale(duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut);
		public static Tweener DOShakeScale(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
			=> DOTween.Wobble(target, () => target.localScale, v => target.localScale = v, duration, t => Shake(strength, vibrato, t, fadeOut));
		/// <summary>
		/// The elasticity argument is ignored here, unlike DOTween, where it sets how far the punch
		/// swings back past the start.
		/// </summary>
		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
			=> DOTween.Wobble(target, () => target.localScale, v => target.localScale = v, duration,
				t => punch * ((float)Math.Sin(t * Math.PI * Math.Max(1, vibrato)) * (1f - t)));

		// RectTransform
		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
			=> DOTween.To(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration).On(target);
		public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
			=> DOTween.To(() => target.anchoredPosition.x, v => target.anchoredPosition = new Vector2(v, target.anchoredPosition.y), endValue, duration).On(target);
		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
			=> DOTween.To(() => target.anchoredPosition.y, v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, v), endValue, duration).On(target);
		public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
			=> DOTween.To(() => target.sizeDelta, v => target.sizeDelta = v, endValue, duration).On(target);
		public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
			=> target.DOShakeAnchorPos(duration, new Vector2(strength, strength), vibrato, randomness, snapping, fadeOut);
		public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, Vector2 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
			=> DOTween.Wobble(target, () => target.anchoredPosition, v => target.anchoredPosition = v, duration, t => Shake(strength, vibrato, t, fadeOut));

		// Colours and fades
		public static Tweener DOFade(this Graphic target, float endValue, float duration)
			=> DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration).On(target);
		public static Tweener DOColor(this Graphic target, Color endValue, float duration)
			=> DOTween.To(() => target.color, c => target.color = c, endValue, duration).On(target);
		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
			=> DOTween.To(() => target.alpha, v => target.alpha = v, endValue, duration).On(target);
		public static Tweener DOFade(this Material target, float endValue, float duration)
			=> DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration).On(target);
		public static Tweener DOColor(this Material target, Color endValue, float duration)
			=> DOTween.To(() => target.color, c => target.color = c, endValue, duration).On(target);
		public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
			=> DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration).On(target);
		public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
			=> DOTween.To(() => target.color, c => target.color = c, endValue, duration).On(target);
		public static Tweener DOFade(this AudioSource target, float endValue, float duration)
			=> DOTween.To(() => target.volume, v => target.volume = v, endValue, duration).On(target);

		public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
		public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);
	}
}
