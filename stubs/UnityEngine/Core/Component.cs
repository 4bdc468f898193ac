// Stand-in for the Unity engine (UnityEngine), written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A part of a GameObject; made only by GameObject.AddComponent (or Instantiate).</summary>
	public class Component : Object
	{
		[ThreadStatic] internal static GameObject _ctorOwner;
		internal GameObject _gameObject;

		/// <summary>
		/// The owner comes from _ctorOwner, which CloneGo sets only around the constructor call. A
		/// component made with new any other way gets whatever that field holds on the thread,
		/// whereas Unity logs a warning for a MonoBehaviour made with new.
		/// </summary>
		public Component() { _gameObject = _ctorOwner; }

		public GameObject gameObject => _gameObject;
		public Transform transform => _gameObject?.transform;
		public override string name
		{
			get => (object)_gameObject != null ? _gameObject.name : base.name;
			set { if ((object)_gameObject != null) _gameObject.name = value; else base.name = value; }
		}
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		public bool CompareTag(string t) => gameObject.CompareTag(t);

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
		public Component GetComponentInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentInChildren(type, includeInactive);
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>(false);
		public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);
		public Component GetComponentInParent(Type type) => gameObject.GetComponentInParent(type);
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);

		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.BroadcastMessage(methodName, value, options);
	}

	/// <summary>A component that can be switched on and off.</summary>
	public class Behaviour : Component
	{
		internal bool _enabled = true;
		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (this is MonoBehaviour mb) EngineLoop.RefreshBehaviour(mb);
			}
		}
		public bool isActiveAndEnabled => !_destroyed && _enabled && (object)gameObject != null && gameObject.activeInHierarchy;
	}
}
