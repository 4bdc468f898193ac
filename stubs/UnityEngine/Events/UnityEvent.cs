// Stand-in for the Unity engine (UnityEngine.Events), written from the game's calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

	/// <summary>
	/// Listeners added at run time, after the persistent (scene-set) calls: a method by name on a target object, copied with
	/// it by Instantiate, kept by RemoveAllListeners, switched by SetPersistentListenerState. A copy of the lists is invoked,
	/// so a listener may add or remove others.
	/// </summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		[Serializable]
		internal class PersistentCall
		{
			public Object target;
			public string method;
			public bool dynamic;
			public bool intArgument;
			public int argument;
			public UnityEventCallState state = UnityEventCallState.RuntimeOnly;
		}

		[NonSerialized] private List<Delegate> _calls;
		[SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		private List<Delegate> Calls { get { return _calls ?? (_calls = new List<Delegate>()); } }

		protected void AddCall(Delegate call) { if (call != null) Calls.Add(call); }

		protected void RemoveCall(Delegate call) { Calls.Remove(call); }

		protected Delegate[] CurrentCalls() { return Calls.ToArray(); }

		/// <summary>Runs the persistent calls that are on (a dynamic one gets the event's argument, one set with an int that int).</summary>
		protected void InvokePersistent(object[] args)
		{
			if (m_PersistentCalls == null) return;
			foreach (var c in m_PersistentCalls.ToArray())
			{
				if (c.state == UnityEventCallState.Off || c.target == null) continue;
				var a = c.dynamic ? args : c.intArgument ? new object[] { c.argument } : new object[0];
				var m = Array.Find(c.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
					x => x.Name == c.method && x.GetParameters().Length == a.Length);
				m.Invoke(c.target, a);
			}
		}

		internal void AddPersistent(Delegate call, bool dynamic, int? argument = null)
		{
			if (!(call.Target is Object target)) throw new ArgumentException("A persistent call needs a method of an engine object.");
			(m_PersistentCalls ?? (m_PersistentCalls = new List<PersistentCall>())).Add(new PersistentCall { target = target, method = call.Method.Name, dynamic = dynamic, intArgument = argument.HasValue, argument = argument ?? 0 });
		}

		public void RemoveAllListeners() { Calls.Clear(); }

		public void SetPersistentListenerState(int index, UnityEventCallState state) { m_PersistentCalls[index].state = state; }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }
		public void Invoke()
		{
			InvokePersistent(new object[0]);
			foreach (var d in CurrentCalls()) ((UnityAction)d)();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
		public void Invoke(T0 arg0)
		{
			InvokePersistent(new object[] { arg0 });
			foreach (var d in CurrentCalls()) ((UnityAction<T0>)d)(arg0);
		}
	}
}

namespace UnityEditor.Events
{
	using UnityEngine.Events;

	/// <summary>The editor's way to set a scene's (persistent) calls; the start uses it to bind what a scene file would.</summary>
	public static class UnityEventTools
	{
		public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) => unityEvent.AddPersistent(call, false);
		public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) => unityEvent.AddPersistent(call, true);
		public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call) => unityEvent.AddPersistent(call, false);
		public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument) => unityEvent.AddPersistent(call, false, argument);
	}
}
