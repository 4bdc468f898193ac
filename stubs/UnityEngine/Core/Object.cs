// Stand-in for the Unity engine (UnityEngine), written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only the message constructor exists in this stub; Unity's UnityException also has a
	/// parameterless constructor and one taking an inner exception.
	/// </summary>
	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	/// <summary>Base of every engine object: a destroyed object compares equal to null, as in Unity.</summary>
	public class Object
	{
		static int _nextId;
		readonly int _id = System.Threading.Interlocked.Increment(ref _nextId);
		string _name = "";
		internal bool _destroyed;

		public virtual string name { get => _name; set => _name = value ?? ""; }

		static bool IsAlive(Object o) => (object)o != null && !o._destroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool an = (object)a == null, bn = (object)b == null;
			if (an && bn) return true;
			if (bn) return !IsAlive(a);
			if (an) return !IsAlive(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => IsAlive(o);
		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return this == (Object)other;
		}
		public override int GetHashCode() => _id;
		public override string ToString() => IsAlive(this) ? name + " (" + GetType().FullName + ")" : "null";

		// ---- destruction ----
		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj)) return;
			EngineLoop.ScheduleDestroy(obj, t);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if ((object)go == null) return;
			if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
			go._dontDestroyOnLoad = true;
		}

		// ---- instantiation ----
		public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
		public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, true, position, rotation);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, true, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

		// ---- search over the active objects of the scene ----
		public static Object FindObjectOfType(Type type)
		{
			foreach (var o in EngineLoop.FindActive(type)) return o;
			return null;
		}
		public static Object[] FindObjectsOfType(Type type) => EngineLoop.FindActive(type).ToArray();
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var l = EngineLoop.FindActive(typeof(T));
			var r = new T[l.Count];
			for (int i = 0; i < r.Length; i++) r[i] = (T)l[i];
			return r;
		}
	}
}
