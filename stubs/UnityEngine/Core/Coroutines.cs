// Stand-in for the Unity engine (UnityEngine), written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	/// <summary>Waits this many seconds of scaled game time.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>A yield that keeps the coroutine waiting while <see cref="keepWaiting"/> is true.</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	/// <summary>A running coroutine; yielding it waits for its end.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Seconds, EndOfFrame, Custom, Async, Routine }
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal bool done;
		internal Wait wait;
		internal int lastFrame = -1, eofFrame;
		internal float until;
		internal object waitOn;
		internal Coroutine child;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

		// Whether the wait is over in the given phase of the frame loop.
		internal bool Ready(bool endOfFrame)
		{
			if (done) return false;
			if (wait == Wait.EndOfFrame) return endOfFrame && Time.frameCount >= eofFrame;
			if (endOfFrame || Time.frameCount <= lastFrame) return false;
			switch (wait)
			{
				case Wait.Frame: return true;
				case Wait.Seconds: return Time.time >= until;
				case Wait.Custom: return !SafeKeepWaiting();
				case Wait.Async: return ((AsyncOperation)waitOn).isDone;
				default: return false;
			}
		}
		bool SafeKeepWaiting()
		{
			try { return ((IEnumerator)waitOn).MoveNext(); }
			catch (Exception e) { Debug.LogException(e); return false; }
		}

		/// <summary>Runs the routine to its next yield and records what it waits for.</summary>
		internal void Advance()
		{
			if (done) return;
			object cur;
			try
			{
				if (!routine.MoveNext()) { Finish(); return; }
				cur = routine.Current;
			}
			catch (Exception e)
			{
				Debug.LogException(e, owner);
				Finish();
				return;
			}
			if (done) return; // stopped from inside
			lastFrame = Time.frameCount;
			waitOn = cur;
			child = null;
			switch (cur)
			{
				case WaitForSeconds ws: wait = Wait.Seconds; until = Time.time + ws.m_Seconds; break;
				case WaitForEndOfFrame _:
					wait = Wait.EndOfFrame;
					eofFrame = EngineLoop._inFrame && !EngineLoop._endOfFrame ? Time.frameCount : Time.frameCount + 1;
					break;
				case Coroutine c:
					if (c.done) wait = Wait.Frame;
					else { wait = Wait.Routine; c.waiters.Add(this); }
					break;
				case AsyncOperation _: wait = Wait.Async; break;
				case CustomYieldInstruction _: wait = Wait.Custom; break;
				case IEnumerator e:
					var inner = new Coroutine(owner, e);
					child = inner;
					EngineLoop._coroutines.Add(inner);
					inner.Advance();
					if (inner.done) wait = Wait.Frame;
					else { wait = Wait.Routine; inner.waiters.Add(this); }
					break;
				default: wait = Wait.Frame; break;
			}
		}

		void Finish()
		{
			done = true;
			EngineLoop._coroutines.Remove(this);
			foreach (var w in waiters.ToArray()) if (!w.done && w.wait == Wait.Routine) w.Advance();
			waiters.Clear();
		}

		/// <summary>Stops this coroutine and the nested ones it waits on; those waiting on it wait for ever, as in Unity.</summary>
		internal void Stop()
		{
			for (var c = this; c != null; c = c.child)
			{
				c.done = true;
				EngineLoop._coroutines.Remove(c);
			}
		}
	}

	/// <summary>An operation that ends later (scene loading); yield it to wait for its end.</summary>
	public class AsyncOperation : YieldInstruction
	{
		internal bool _done;
		internal float _progress;
		public bool isDone => _done;
		public float progress => _progress;
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
		public event Action<AsyncOperation> completed;
		internal void Complete()
		{
			_done = true; _progress = 1f;
			completed?.Invoke(this);
		}
	}
}
