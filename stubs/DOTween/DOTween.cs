// Stand-in for DOTween (DG.Tweening), written from the game's calls.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		public static Sequence Sequence() => new Sequence();

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
			=> Make(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => Math.Abs(b - a));

		public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
			=> Make(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (double)(b - a) * t), (a, b) => Math.Abs(b - a));

		public static Tweener To(DOGetter<uint> getter, DOSetter<uint> setter, uint endValue, float duration)
			=> Make(getter, setter, endValue, duration, (a, b, t) => (uint)Math.Max(0, Math.Round(a + ((double)b - a) * t)), (a, b) => Math.Abs((float)b - a));

		public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
			=> Make(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => (b - a).magnitude);

		public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
			=> Make(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => (b - a).magnitude);

		public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
			=> Make(getter, setter, endValue, duration, LerpColor, (a, b) => Math.Abs(b.a - a.a) + Math.Abs(b.r - a.r) + Math.Abs(b.g - a.g) + Math.Abs(b.b - a.b));

		/// <summary>Tweens only the alpha of a colour.</summary>
		public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			float start = 0f;
			Tweener tw = null;
			tw = new Tweener(duration, () => start = getter().a,
				(pos, fwd) => { var c = getter(); c.a = start + (endValue - start) * tw.Progress(pos, fwd); setter(c); },
				() => Math.Abs(endValue - start));
			return tw;
		}

		/// <summary>Kills the tweens whose target or id is this; returns how many.</summary>
		public static int Kill(object targetOrId, bool complete = false)
		{
			if (targetOrId == null) return 0;
			int n = 0;
			foreach (var t in TweenManager.All.ToArray())
				if (t.active && (Same(t.target, targetOrId) || Same(t.id, targetOrId))) { t.Kill(complete); n++; }
			return n;
		}

		static bool Same(object a, object b) => a != null && (ReferenceEquals(a, b) || !(a is UnityEngine.Object) && a.Equals(b));

		static Color LerpColor(Color a, Color b, float t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

		/// <summary>A tween from the value read when it starts to <paramref name="end"/>.</summary>
		internal static Tweener Make<T>(DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp, Func<T, T, float> distance)
		{
			T start = default(T);
			Tweener tw = null;
			tw = new Tweener(duration, () => start = getter(), (pos, fwd) => setter(lerp(start, end, tw.Progress(pos, fwd))), () => distance(start, end));
			return tw;
		}

		/// <summary>A tween that moves around the value read at start by an offset that dies out (shake, punch).</summary>
		internal static Tweener Wobble(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Func<float, Vector3> offset)
		{
			Vector3 start = default(Vector3);
			Tweener tw = null;
			tw = new Tweener(duration, () => start = getter(), (pos, fwd) =>
			{
				float t = duration > 0f ? Mathf.Clamp01(pos / duration) : 1f;
				setter(t >= 1f ? start : start + offset(fwd ? t : 1f - t));
			}, null);
			tw.ease = Ease.Linear;
			tw.target = target;
			return tw;
		}
	}

	public static class TweenSettingsExtensions
	{
		/// <summary>
		/// Only the sine, quad, cubic, quint and circ eases curve in this stub; expo, elastic, back
		/// and bounce move linearly, unlike DOTween, which shapes each of them.
		/// </summary>
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
		public static T SetLoops<T>(this T t, int loops) where T : Tween { if (t != null && !t.isSequenced) t.loops = loops == 0 ? 1 : loops; return t; }
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { if (t != null && !t.isSequenced) { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; } return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null && !t.isSequenced) t.delay = delay; return t; }
		public static T SetId<T>(this T t, object id) where T : Tween { if (t != null) t.id = id; return t; }
		public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween { if (t != null && !t.started) t.speedBased = isSpeedBased; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onUpdate = action; return t; }

		public static Sequence Append(this Sequence s, Tween t) { s.Add(s.duration, t); return s; }
		public static Sequence Join(this Sequence s, Tween t) { s.Add(s.LastStart, t); return s; }
		public static Sequence Insert(this Sequence s, float atPosition, Tween t) { s.Add(atPosition, t); return s; }
		public static Sequence AppendInterval(this Sequence s, float interval) { s.duration += Math.Max(0f, interval); return s; }
		public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.AddCallback(s.duration, callback); return s; }
	}

	public static class TweenExtensions
	{
		public static T Play<T>(this T t) where T : Tween { if (t != null && t.active) t.isPlaying = true; return t; }
		public static T Pause<T>(this T t) where T : Tween { if (t != null && t.active) t.isPlaying = false; return t; }
		/// <summary>Kills the tween (a null or dead one is let be).</summary>
		public static void Kill(this Tween t, bool complete = false) { if (t != null) t.KillTween(complete); }
		/// <summary>Sends the tween to its end (a null or dead one is let be).</summary>
		public static void Complete(this Tween t) { if (t != null) t.CompleteTween(); }
	}
}
