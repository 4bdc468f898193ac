// Stand-in for the Spine runtime (Spine), written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
	/// <summary>A named animation. Nothing is drawn; every animation lasts <see cref="DefaultDuration"/> seconds.</summary>
	public class Animation
	{
		public const float DefaultDuration = 1f;
		public Animation(string name, float duration) { Name = name; Duration = duration; }
		public string Name { get; }
		public float Duration { get; set; }
	}

	/// <summary>A user event keyed in an animation (this stand-in's animations hold none).</summary>
	public class Event
	{
		public Event(string name) { Name = name; }
		public string Name { get; }
		public int Int;
		public float Float;
		public string String;
		public override string ToString() => Name;
	}

	/// <summary>An animation playing on a track.</summary>
	public class TrackEntry
	{
		internal int completions;
		public TrackEntry(int trackIndex, Animation animation, bool loop) { TrackIndex = trackIndex; Animation = animation; Loop = loop; }
		public int TrackIndex { get; }
		public Animation Animation { get; }
		public bool Loop { get; set; }
		/// <summary>Seconds played since it started.</summary>
		public float Time { get; set; }
		public float TimeScale { get; set; } = 1f;
		public event AnimationState.CompleteDelegate Complete;
		internal void OnComplete(AnimationState s, int loopCount) => Complete?.Invoke(s, TrackIndex, loopCount);
		public override string ToString() => Animation.Name;
	}

	/// <summary>
	/// Tracks of animations advanced on the engine's frame loop while its owner is active and enabled: Start when an
	/// entry begins, Complete at the end of each loop, End when it is replaced or cleared.
	/// </summary>
	public class AnimationState
	{
		public delegate void StartEndDelegate(AnimationState state, int trackIndex);
		public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);
		public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);

		public event StartEndDelegate Start, End;
		public event CompleteDelegate Complete;
		public event EventDelegate Event;

		readonly List<TrackEntry> _tracks = new List<TrackEntry>();
		readonly Component _owner;
		readonly Func<float> _scale;
		bool _dead;

		public float TimeScale { get; set; } = 1f;

		/// <summary>A state driven each frame for <paramref name="owner"/>, scaled by <paramref name="scale"/> (0 pauses).</summary>
		internal AnimationState(Component owner, Func<float> scale)
		{
			_owner = owner;
			_scale = scale;
			EngineLoop.OnFrame += OnFrame;
		}

		internal void Stop() { _dead = true; EngineLoop.OnFrame -= OnFrame; }

		void OnFrame()
		{
			if (_dead || _owner == null) { Stop(); return; }
			if (_owner is Behaviour b && !b.isActiveAndEnabled) return;
			Update(UnityEngine.Time.deltaTime * _scale());
		}

		void Grow(int track)
		{
			while (_tracks.Count <= track) _tracks.Add(null);
		}

		public TrackEntry GetCurrent(int trackIndex) => trackIndex >= 0 && trackIndex < _tracks.Count ? _tracks[trackIndex] : null;

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			Grow(trackIndex);
			var e = new TrackEntry(trackIndex, new Animation(animationName, Animation.DefaultDuration), loop);
			Begin(trackIndex, e);
			return e;
		}

		public void ClearTracks()
		{
			for (int i = 0; i < _tracks.Count; i++) ClearTrack(i);
		}

		public void ClearTrack(int trackIndex)
		{
			if (trackIndex < 0 || trackIndex >= _tracks.Count) return;
			var old = _tracks[trackIndex];
			_tracks[trackIndex] = null;
			if (old != null) End?.Invoke(this, trackIndex);
		}

		void Begin(int trackIndex, TrackEntry e)
		{
			var old = _tracks[trackIndex];
			_tracks[trackIndex] = e;
			if (old != null) End?.Invoke(this, trackIndex);
			Start?.Invoke(this, trackIndex);
		}

		/// <summary>Advances every track by <paramref name="delta"/> seconds.</summary>
		public void Update(float delta)
		{
			if (delta <= 0f) return;
			delta *= TimeScale;
			for (int i = 0; i < _tracks.Count; i++)
			{
				var e = _tracks[i];
				if (e == null) continue;
				e.Time += delta * e.TimeScale;
				float d = e.Animation.Duration;
				int loops = d > 0f ? (int)Math.Floor(e.Time / d) : 1;
				if (!e.Loop) loops = Math.Min(loops, 1);
				while (e.completions < loops && _tracks[i] == e)
				{
					e.completions++;
					e.OnComplete(this, e.completions);
					Complete?.Invoke(this, i, e.completions);
				}
			}
		}
	}
}
