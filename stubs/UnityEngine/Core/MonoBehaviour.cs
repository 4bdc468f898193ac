// Stand-in for the Unity engine (UnityEngine), written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// A script component. Its messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy,
	/// OnApplicationPause, OnApplicationQuit...) are found by reflection, public or not, and run by <see cref="EngineLoop"/>.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken, _enabledState, _started;
		Action _update, _lateUpdate;
		bool _bound;

		static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo FindMethod(Type type, string name)
		{
			lock (_methods)
			{
				if (_methods.TryGetValue((type, name), out var m)) return m;
				for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition) { m = mi; break; }
					if (m != null) break;
				}
				return _methods[(type, name)] = m;
			}
		}

		/// <summary>Calls a message by name if the script has it; exceptions are logged. Returns whether it exists.</summary>
		internal bool CallMessage(string name, object arg = null, int paramCount = -1)
		{
			var m = FindMethod(GetType(), name);
			if (m == null || (paramCount >= 0 && m.GetParameters().Length != paramCount)) return false;
			object result = null;
			try
			{
				var ps = m.GetParameters();
				result = m.Invoke(this, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, this); }
			catch (Exception e) { Debug.LogException(e, this); }
			if (result is IEnumerator routine && !_destroyed && gameObject.activeInHierarchy) StartCoroutine(routine);
			return true;
		}

		void Bind()
		{
			if (_bound) return;
			_bound = true;
			var u = FindMethod(GetType(), "Update");
			if (u != null && u.GetParameters().Length == 0) _update = (Action)Delegate.CreateDelegate(typeof(Action), this, u);
			var l = FindMethod(GetType(), "LateUpdate");
			if (l != null && l.GetParameters().Length == 0) _lateUpdate = (Action)Delegate.CreateDelegate(typeof(Action), this, l);
		}
		internal void RunUpdate(bool late)
		{
			Bind();
			var a = late ? _lateUpdate : _update;
			if (a == null) return;
			try { a(); }
			catch (Exception e) { Debug.LogException(e, this); }
		}

		// ---- coroutines ----
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (_destroyed || !gameObject.activeInHierarchy)
			{
				Debug.LogError(string.Format("Coroutine couldn't be started because the the game object '{0}' is inactive!", name));
				return null;
			}
			var c = new Coroutine(this, routine);
			EngineLoop._coroutines.Add(c);
			c.Advance();
			return c;
		}
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = FindMethod(GetType(), methodName);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }));
		}
		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.owner == this) routine.Stop();
		}
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var c in EngineLoop._coroutines.ToArray())
				if (c.owner == this && ReferenceEquals(c.routine, routine)) c.Stop();
		}
		public void StopCoroutine(string methodName)
		{
			foreach (var c in EngineLoop._coroutines.ToArray())
				if (c.owner == this && c.routine.GetType().Name.StartsWith("<" + methodName + ">")) c.Stop();
		}
		public void StopAllCoroutines()
		{
			foreach (var c in EngineLoop._coroutines.ToArray())
				if (c.owner == this) c.Stop();
		}

		// ---- delayed calls ----
		public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time);

		public static void print(object message) => Debug.Log(message);
	}
}
