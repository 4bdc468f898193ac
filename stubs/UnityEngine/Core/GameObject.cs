// Stand-in for the Unity engine (UnityEngine), written from the game's calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	/// <summary>
	/// A game object: its transform is always a RectTransform. Objects made with <c>new</c> live in the scene;
	/// assets (Resources placeholders, prefabs) live outside it until Instantiate copies them.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal bool _inScene;
		internal bool _dontDestroyOnLoad;
		readonly RectTransform _transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (var t in components) AddComponent(t);
		}
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			Component._ctorOwner = this;
			// Every object gets a RectTransform here, even one made with new; in Unity a plain
			// GameObject gets a Transform, and only UI objects have a RectTransform.
			_transform = new RectTransform();
			Component._ctorOwner = null;
			_components.Add(_transform);
			if (inScene) EngineLoop.AddToScene(this);
		}

		public Transform transform => _transform;
		public GameObject gameObject => this;
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool CompareTag(string t) => tag == t;

		public bool activeSelf => _activeSelf;
		/// <summary>True when this object and all its parents are active and it is in the scene.</summary>
		public bool activeInHierarchy => !_destroyed && ActiveChain() && RootObject()._inScene;
		internal bool ActiveChain()
		{
			for (var t = _transform as Transform; t != null; t = t._parent)
				if (!t.gameObject._activeSelf) return false;
			return true;
		}
		internal GameObject RootObject() => _transform.root.gameObject;
		// Active for searches: in the scene as activeInHierarchy; for assets (prefabs) the activeSelf chain.
		internal bool ActiveForSearch => RootObject()._inScene ? activeInHierarchy : ActiveChain();

		public void SetActive(bool value)
		{
			if (_activeSelf == value || _destroyed) return;
			_activeSelf = value;
			EngineLoop.RefreshTree(this);
		}

		// ---- components ----
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return _transform;
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), false))
					foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
						if (req != null && req != type && GetComponent(req) == null) AddComponent(req);
			Component c;
			var saved = Component._ctorOwner;
			Component._ctorOwner = this;
			try { c = (Component)Activator.CreateInstance(type, true); }
			catch (TargetInvocationException e) { throw e.InnerException ?? e; }
			finally { Component._ctorOwner = saved; }
			c._gameObject = this;
			_components.Add(c);
			if (c is MonoBehaviour mb) EngineLoop.RefreshBehaviour(mb);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type)
		{
			foreach (var c in _components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>() => ToArray<T>(FindAll(typeof(T), false, false));
		public Component[] GetComponents(Type type) => FindAll(type, false, false).ToArray();
		public void GetComponents<T>(List<T> results) { results.Clear(); foreach (var c in FindAll(typeof(T), false, false)) results.Add((T)(object)c); }

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			var l = FindAll(type, includeInactive, true, true);
			return l.Count > 0 ? l[0] : null;
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => ToArray<T>(FindAll(typeof(T), includeInactive, true));
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }

		public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
		public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
		public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
		public Component GetComponentInParent(Type type, bool includeInactive)
		{
			for (var t = _transform as Transform; t != null; t = t._parent)
			{
				if (!includeInactive && !t.gameObject.ActiveForSearch) continue;
				var c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var l = new List<T>();
			for (var t = _transform as Transform; t != null; t = t._parent)
				if (includeInactive || t.gameObject.ActiveForSearch)
					foreach (var c in t.gameObject._components) if (c is T x) l.Add(x);
			return l.ToArray();
		}

		internal List<Component> FindAll(Type type, bool includeInactive, bool children, bool firstOnly = false)
		{
			var l = new List<Component>();
			Collect(this, type, includeInactive, children, firstOnly, l);
			return l;
		}
		static void Collect(GameObject go, Type type, bool includeInactive, bool children, bool firstOnly, List<Component> l)
		{
			if (!includeInactive && children && !go.ActiveForSearch) return;
			foreach (var c in go._components)
				if (type.IsInstanceOfType(c)) { l.Add(c); if (firstOnly) return; }
			if (!children) return;
			foreach (var ch in go._transform._children.ToArray())
			{
				Collect(ch.gameObject, type, includeInactive, true, firstOnly, l);
				if (firstOnly && l.Count > 0) return;
			}
		}
		static T[] ToArray<T>(List<Component> l)
		{
			var r = new T[l.Count];
			for (int i = 0; i < r.Length; i++) r[i] = (T)(object)l[i];
			return r;
		}

		// ---- messages ----
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			// The options argument is ignored, so a name that no script handles is silently
			// skipped; in Unity, RequireReceiver logs an error when nothing receives the message.
			foreach (var mb in GetComponentsInChildren<MonoBehaviour>(false)) mb.CallMessage(methodName, value);
		}
	}
}
