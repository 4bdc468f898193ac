// Stand-in for DOTween (DG.Tweening), written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum LoopType { Restart, Yoyo }

	public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

	public enum Ease
	{
		Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
		InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
		InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
	}

	/// <summary>
	/// A tween that runs on the engine's frame loop: after its delay it moves over its duration (per loop), then
	/// completes (OnComplete) and is killed. Elapsed time counts the delay; the position is the time inside a loop.
	/// </summary>
	public abstract class Tween
	{
		internal object id, target;
		internal float delay, duration;
		internal int loops = 1, completedLoops;
		internal LoopType loopType = LoopType.Restart;
		internal Ease ease = Ease.OutQuad;
		internal bool speedBased, isPlaying = true, active = true, started, isComplete, isSequenced;
		internal float elapsed; // time since the tween's start, delay included
		internal TweenCallback onComplete, onUpdate;

		protected Tween() { TweenManager.Add(this); }

		/// <summary>Loops to run: endless (-1) only outside a sequence.</summary>
		internal int TotalLoops => loops < 0 ? (isSequenced ? 1 : -1) : Math.Max(1, loops);
		internal float LoopsDuration => TotalLoops < 0 ? float.PositiveInfinity : duration * TotalLoops;
		/// <summary>Length inside a sequence: delay plus every loop (endless loops count as one there).</summary>
		internal float FullLength => delay + duration * Math.Max(1, loops);

		/// <summary>Reads the start values when the tween first starts (after its delay).</summary>
		internal virtual void Startup() { }
		/// <summary>Applies the value for a loop position in [0, duration], going forward or back.</summary>
		internal abstract void Apply(float position, bool forward);
		internal virtual void ResetChildren() { }

		bool Forward(int loop) => loopType != LoopType.Yoyo || loop % 2 == 0;

		/// <summary>Moves to a time since start (delay included) and fires the callbacks crossed.</summary>
		internal void GotoTime(float time)
		{
			if (!active) return;
			elapsed = time;
			if (time < delay) return;
			if (!started)
			{
				started = true;
				Startup();
			}
			float pos = time - delay;
			int total = TotalLoops;
			int loop = duration > 0f ? (int)Math.Floor(pos / duration) : total < 0 ? 0 : int.MaxValue;
			if (total >= 0 && loop >= total)
			{
				while (completedLoops < total - 1)
				{
					completedLoops++;
					Apply(duration, Forward(completedLoops - 1));
					if (!active) return;
					if (loopType == LoopType.Restart) ResetChildren();
				}
				Apply(duration, Forward(total - 1));
				onUpdate?.Invoke();
				if (!active || isComplete) return;
				completedLoops = total;
				Finish();
				return;
			}
			while (completedLoops < loop)
			{
				completedLoops++;
				Apply(duration, Forward(completedLoops - 1));
				if (!active) return;
				if (loopType == LoopType.Restart) ResetChildren();
			}
			Apply(pos - loop * duration, Forward(loop));
			onUpdate?.Invoke();
		}

		void Finish()
		{
			isComplete = true;
			isPlaying = false;
			onComplete?.Invoke();
			if (!isSequenced) KillTween(false);
		}

		/// <summary>Eased progress of a position in the loop.</summary>
		internal float Progress(float position, bool forward)
		{
			float t = duration > 0f ? Mathf.Clamp01(position / duration) : 1f;
			return Easing.Evaluate(ease, forward ? t : 1f - t);
		}

		internal void Update(float dt)
		{
			if (!active || !isPlaying || isComplete) return;
			GotoTime(elapsed + dt);
		}

		internal void KillTween(bool complete)
		{
			if (!active || isSequenced) return;
			if (complete && !isComplete && TotalLoops >= 0) GotoTime(delay + LoopsDuration);
			if (!active) return;
			active = false;
			isPlaying = false;
			TweenManager.Remove(this);
		}

		internal void CompleteTween()
		{
			if (!active || isSequenced || isComplete || TotalLoops < 0) return;
			GotoTime(delay + LoopsDuration);
		}

		public bool IsPlaying() => active && isPlaying && !isComplete;
		public bool IsActive() => active;

		public void Restart(bool includeDelay = true)
		{
			if (!active) return;
			isComplete = false;
			completedLoops = 0;
			ResetChildren();
			if (started) Apply(0f, true);
			elapsed = 0f;
			isPlaying = true;
			if (!includeDelay) GotoTime(delay);
		}

		/// <summary>Jumps to a position (after the delay, loops included) and plays or pauses.</summary>
		public void Goto(float to, bool andPlay = false)
		{
			if (!active) return;
			if (to < elapsed - delay) { isComplete = false; completedLoops = 0; ResetChildren(); }
			GotoTime(delay + Math.Max(0f, to));
			if (active && !isComplete) isPlaying = andPlay;
		}

		public float Duration(bool includeLoops = true) => includeLoops ? LoopsDuration : duration;
		public float Elapsed(bool includeLoops = true) => Math.Max(0f, includeLoops ? elapsed - delay : (elapsed - delay) - completedLoops * duration);
	}

	/// <summary>A tween of one value between its start (read when it starts) and its end.</summary>
	public class Tweener : Tween
	{
		readonly Action _startup;
		readonly Action<float, bool> _apply;
		readonly Func<float> _distance;

		internal Tweener(float duration, Action startup, Action<float, bool> apply, Func<float> distance)
		{
			this.duration = duration;
			_startup = startup;
			_apply = apply;
			_distance = distance;
		}

		internal override void Startup()
		{
			_startup?.Invoke();
			if (speedBased && _distance != null) duration = duration > 0 ? _distance() / duration : 0f;
		}

		internal override void Apply(float position, bool forward) => _apply(position, forward);
	}

	/// <summary>Tweens, intervals and callbacks placed on one timeline.</summary>
	public sealed class Sequence : Tween
	{
		internal readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
		internal readonly List<(float at, TweenCallback cb)> callbacks = new List<(float, TweenCallback)>();
		float _lastStart, _lastPos = -1f;

		internal Sequence() { ease = Ease.Linear; }

		internal void Add(float at, Tween t)
		{
			if (t == null || !t.active || t.isSequenced) return;
			t.isSequenced = true;
			TweenManager.Remove(t);
			_lastStart = at;
			items.Add((at, t));
			duration = Math.Max(duration, at + t.FullLength);
		}

		internal void AddCallback(float at, TweenCallback cb)
		{
			callbacks.Add((at, cb));
			duration = Math.Max(duration, at);
		}

		internal float LastStart => _lastStart;

		internal override void Startup() { _lastPos = -1f; }

		internal override void ResetChildren()
		{
			for (int i = items.Count - 1; i >= 0; i--)
			{
				var t = items[i].tween;
				if (t.started) t.Apply(0f, true);
				t.elapsed = 0f; t.completedLoops = 0; t.isComplete = false;
			}
			_lastPos = -1f;
		}

		internal override void Apply(float position, bool forward)
		{
			float pos = forward ? position : duration - position;
			foreach (var (at, t) in items.ToArray())
			{
				if (!t.active || t.target is UnityEngine.Object o && o == null) continue;
				float local = pos - at;
				if (local < 0f && !t.started) continue;
				if (t.isComplete && local >= t.FullLength) continue;
				t.GotoTime(Mathf.Clamp(local, 0f, t.FullLength));
				if (!active) return;
			}
			foreach (var (at, cb) in callbacks.ToArray())
			{
				if (at > _lastPos && at <= pos) cb?.Invoke();
				if (!active) return;
			}
			_lastPos = pos;
		}
	}

	/// <summary>
	/// Runs the playing tweens once per engine frame; a tween whose target was destroyed is killed. When the frame count
	/// goes back (the engine was reset for a new run) the tweens of the old run are dropped.
	/// </summary>
	internal static class TweenManager
	{
		static readonly List<Tween> _tweens = new List<Tween>();
		static int _seen, _lastOnFrame;

		static TweenManager() { EngineLoop.OnFrame += OnFrame; }

		internal static void Add(Tween t) { CheckReset(Time.frameCount, false); _tweens.Add(t); }
		internal static void Remove(Tween t) => _tweens.Remove(t);
		internal static List<Tween> All => _tweens;

		static void CheckReset(int now, bool onFrame)
		{
			if (now < _seen || onFrame && now <= _lastOnFrame)
			{
				foreach (var t in _tweens) { t.active = false; t.isPlaying = false; }
				_tweens.Clear();
				_lastOnFrame = 0;
			}
			_seen = now;
			if (onFrame) _lastOnFrame = now;
		}

		static void OnFrame()
		{
			CheckReset(Time.frameCount, true);
			foreach (var t in _tweens.ToArray())
			{
				if (!t.active) continue;
				if (t.target is UnityEngine.Object o && o == null) { t.Kill(); continue; }
				try { t.Update(Time.deltaTime); }
				catch (Exception e)
				{
					Debug.LogWarning("DOTween: a tween's callback or setter failed and the tween was killed: " + e);
					t.Kill();
				}
			}
		}
	}

	internal static class Easing
	{
		internal static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
				case Ease.OutSine: case Ease.Unset: return (float)Math.Sin(t * Math.PI / 2);
				case Ease.InOutSine: return (float)(1 - Math.Cos(t * Math.PI)) / 2f;
				case Ease.InQuad: return t * t;
				case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
				case Ease.InOutQuad: return InOut(t, 2);
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: return 1f - (float)Math.Pow(1 - t, 3);
				case Ease.InOutCubic: return InOut(t, 3);
				case Ease.InQuint: return (float)Math.Pow(t, 5);
				case Ease.OutQuint: return 1f - (float)Math.Pow(1 - t, 5);
				case Ease.InOutQuint: return InOut(t, 5);
				case Ease.InCirc: return 1f - (float)Math.Sqrt(1 - t * t);
				case Ease.OutCirc: return (float)Math.Sqrt(1 - (1 - t) * (1 - t));
				default: return t; // the rest move linearly
			}
		}

		static float InOut(float t, int p) => t < 0.5f ? (float)Math.Pow(2 * t, p) / 2f : 1f - (float)Math.Pow(2 - 2 * t, p) / 2f;
	}
}
