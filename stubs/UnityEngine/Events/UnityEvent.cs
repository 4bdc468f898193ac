// Stand-in for the Unity engine (UnityEngine.Events), written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

	/// <summary>Listeners added at run time; a copy of the list is invoked, so a listener may add or remove others.</summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] private List<Delegate> _calls;

		private List<Delegate> Calls { get { return _calls ?? (_calls = new List<Delegate>()); } }

		protected void AddCall(Delegate call) { if (call != null) Calls.Add(call); }

		protected void RemoveCall(Delegate call) { Calls.Remove(call); }

		protected Delegate[] CurrentCalls() { return Calls.ToArray(); }

		public void RemoveAllListeners() { Calls.Clear(); }

		/// <summary>No scene file is loaded, so an event holds no inspector-set (persistent) calls: there is nothing to switch.</summary>
		public void SetPersistentListenerState(int index, UnityEventCallState state) { }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }
		public void Invoke()
		{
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
			foreach (var d in CurrentCalls()) ((UnityAction<T0>)d)(arg0);
		}
	}
}
