// Stand-in for the Unity engine (UnityEngine), written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Stand-in only: the frame loop and the world of scene objects. Each <see cref="Step"/> is one frame of
	/// <see cref="FrameTime"/> game seconds: Start of new scripts, Update, due Invokes, coroutines, LateUpdate,
	/// end-of-frame coroutines, <see cref="OnFrame"/>, then the destroys of the frame and a pending scene load.
	/// </summary>
	public static class EngineLoop
	{
		public const float FrameTime = 0.05f;
		/// <summary>Raised once per frame after Update, LateUpdate and coroutines.</summary>
		public static event Action OnFrame;

		internal static readonly List<GameObject> _objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> _live = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> _pendingStart = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		internal static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
		static readonly List<(Object obj, float at)> _destroyQueue = new List<(Object, float)>();
		internal static bool _inFrame, _endOfFrame;
		internal static int _suspend;

		internal sealed class InvokeEntry
		{
			public MonoBehaviour target; public string method; public float at;
		}

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			if (_inFrame) throw new InvalidOperationException("EngineLoop.Step called from inside a frame");
			WWW.WaitPending();
			_inFrame = true; _endOfFrame = false;
			try
			{
				Time.Advance(FrameTime);
				RunStarts();
				foreach (var mb in _live.ToArray()) if (mb._enabledState && !mb._destroyed) mb.RunUpdate(false);
				RunInvokes();
				RunCoroutines(false);
				foreach (var mb in _live.ToArray()) if (mb._enabledState && !mb._destroyed) mb.RunUpdate(true);
				SceneManager.UpdateAsync();
				_endOfFrame = true;
				RunCoroutines(true);
				if (OnFrame != null)
					foreach (Action a in OnFrame.GetInvocationList())
					{
						try { a(); }
						catch (Exception e) { Debug.LogException(e); }
					}
				RunDestroys();
			}
			finally { _inFrame = false; _endOfFrame = false; }
			SceneManager.DoPendingLoad();
			_objects.RemoveAll(o => o._destroyed);
		}

		/// <summary>Runs frames for this much game time (at least one frame).</summary>
		public static void Run(float seconds)
		{
			int n = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4));
			for (int i = 0; i < n; i++) Step();
		}

		/// <summary>Sends OnApplicationPause(paused) to the scripts of the active objects, as the player does.</summary>
		public static void Pause(bool paused)
		{
			foreach (var mb in ActiveScripts()) mb.CallMessage("OnApplicationPause", paused, 1);
		}

		/// <summary>Sends OnApplicationQuit to the scripts of the active objects.</summary>
		public static void Quit()
		{
			foreach (var mb in ActiveScripts()) mb.CallMessage("OnApplicationQuit", null, 0);
		}

		/// <summary>
		/// Destroys every object (DontDestroyOnLoad ones too, with their OnDisable/OnDestroy), drops coroutines, invokes,
		/// loaded resources and the current scene, resets Time, Random, Screen and Application's records. Registered
		/// scene builders stay.
		/// </summary>
		public static void Reset()
		{
			_suspend = 0;
			foreach (var go in _objects.ToArray())
				if (!go._destroyed && go.transform.parent == null) DestroyNow(go);
			_objects.Clear(); _live.Clear(); _pendingStart.Clear(); _coroutines.Clear(); _invokes.Clear(); _destroyQueue.Clear();
			_inFrame = _endOfFrame = false;
			Time.ResetTime();
			Random.InitState(12345);
			Resources.ClearCache();
			SceneManager.ResetState();
			Application.ResetState();
			Screen.ResetState();
			WWW.ResetState();
		}

		static List<MonoBehaviour> ActiveScripts()
		{
			var l = new List<MonoBehaviour>();
			foreach (var go in _objects.ToArray())
				if (go.activeInHierarchy)
					foreach (var c in go._components.ToArray())
						if (c is MonoBehaviour mb && mb._awoken && !mb._destroyed) l.Add(mb);
			return l;
		}

		static void RunStarts()
		{
			for (int guard = 0; guard < 100 && _pendingStart.Count > 0; guard++)
			{
				var batch = _pendingStart.ToArray();
				_pendingStart.Clear();
				foreach (var mb in batch)
				{
					if (mb._destroyed || mb._started) continue;
					if (!mb._enabledState) continue; // started when enabled again
					mb._started = true;
					mb.CallMessage("Start", null, 0);
				}
			}
		}

		static void RunInvokes()
		{
			while (true)
			{
				InvokeEntry next = null;
				foreach (var i in _invokes) if (i.at <= Time.time && (next == null || i.at < next.at)) next = i;
				if (next == null) return;
				_invokes.Remove(next);
				if (next.target._destroyed) continue;
				if (!next.target.CallMessage(next.method, null, 0))
					Debug.LogError("Trying to Invoke method: " + next.target.GetType().Name + "." + next.method + " couldn't be called.");
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var c in _coroutines.ToArray())
				if (c.Ready(endOfFrame)) c.Advance();
		}

		static void RunDestroys()
		{
			var due = _destroyQueue.FindAll(d => d.at <= Time.time);
			_destroyQueue.RemoveAll(d => d.at <= Time.time);
			foreach (var d in due) DestroyNow(d.obj);
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float time)
			=> _invokes.Add(new InvokeEntry { target = target, method = method, at = Time.time + Math.Max(0, time) });

		internal static void AddToScene(GameObject go)
		{
			go._inScene = true;
			_objects.Add(go);
		}

		/// <summary>Runs the life cycle changes (Awake, OnEnable, OnDisable) of a subtree after its activity may have changed.</summary>
		internal static void RefreshTree(GameObject go)
		{
			if (_suspend > 0 || go._destroyed) return;
			foreach (var c in go._components.ToArray())
				if (c is MonoBehaviour mb) RefreshBehaviour(mb);
			foreach (var ch in go.transform._children.ToArray()) RefreshTree(ch.gameObject);
		}

		internal static void RefreshBehaviour(MonoBehaviour mb)
		{
			if (_suspend > 0 || mb._destroyed || (object)mb._gameObject == null) return;
			bool active = mb._gameObject.activeInHierarchy;
			if (active && !mb._awoken)
			{
				mb._awoken = true;
				mb.CallMessage("Awake", null, 0);
				if (mb._destroyed) return;
				active = mb._gameObject.activeInHierarchy;
			}
			bool want = active && mb._enabled;
			if (want && !mb._enabledState)
			{
				mb._enabledState = true;
				_live.Add(mb);
				if (!mb._started) _pendingStart.Add(mb);
				mb.CallMessage("OnEnable", null, 0);
			}
			else if (!want && mb._enabledState)
			{
				mb._enabledState = false;
				_live.Remove(mb);
				mb.CallMessage("OnDisable", null, 0);
			}
			if (!mb._gameObject.activeInHierarchy) mb.StopAllCoroutines();
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			foreach (var d in _destroyQueue) if (ReferenceEquals(d.obj, obj) && t <= 0) return;
			_destroyQueue.Add((obj, t <= 0 ? float.NegativeInfinity : Time.time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj._destroyed) return;
			switch (obj)
			{
				case GameObject go:
					var all = new List<GameObject>();
					Collect(go, all);
					var scripts = new List<MonoBehaviour>();
					foreach (var g in all)
						foreach (var c in g._components) if (c is MonoBehaviour mb) scripts.Add(mb);
					foreach (var mb in scripts) Disable(mb);
					foreach (var mb in scripts) if (mb._awoken && !mb._destroyed) mb.CallMessage("OnDestroy", null, 0);
					if (go._destroyed) return;
					go.transform.SetParentRaw(null);
					foreach (var g in all)
					{
						foreach (var c in g._components) c._destroyed = true;
						g._destroyed = true;
					}
					break;
				case Transform _:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					break;
				case Component comp:
					if (comp is MonoBehaviour m)
					{
						Disable(m);
						if (m._awoken) m.CallMessage("OnDestroy", null, 0);
					}
					comp._gameObject?._components.Remove(comp);
					comp._destroyed = true;
					break;
				default:
					obj._destroyed = true;
					break;
			}
		}

		static void Disable(MonoBehaviour mb)
		{
			if (mb._enabledState)
			{
				mb._enabledState = false;
				_live.Remove(mb);
				mb.CallMessage("OnDisable", null, 0);
			}
			mb.StopAllCoroutines();
			_invokes.RemoveAll(i => i.target == mb);
		}

		static void Collect(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (var ch in go.transform._children) Collect(ch.gameObject, all);
		}

		/// <summary>The scene's active objects' components (or active GameObjects) of a type, in creation order.</summary>
		internal static List<Object> FindActive(Type type)
		{
			var l = new List<Object>();
			bool gos = type.IsAssignableFrom(typeof(GameObject));
			foreach (var go in _objects.ToArray())
			{
				if (go._destroyed || !go.activeInHierarchy) continue;
				if (gos && type == typeof(GameObject)) { l.Add(go); continue; }
				foreach (var c in go._components) if (type.IsInstanceOfType(c)) l.Add(c);
			}
			return l;
		}

		/// <summary>Destroys the scene's objects except DontDestroyOnLoad ones (scene change).</summary>
		internal static void UnloadScene()
		{
			foreach (var go in _objects.ToArray())
				if (!go._destroyed && go.transform.parent == null && !go._dontDestroyOnLoad) DestroyNow(go);
			_objects.RemoveAll(o => o._destroyed);
			_destroyQueue.RemoveAll(d => d.obj._destroyed);
		}

		/// <summary>Runs the life cycle of every scene object (after a scene was built).</summary>
		internal static void ActivateAll()
		{
			foreach (var go in _objects.ToArray())
				if (!go._destroyed && go.transform.parent == null) RefreshTree(go);
		}
	}

	/// <summary>Game time: advanced by <see cref="EngineLoop.FrameTime"/> each frame (scaled by timeScale), so runs repeat.</summary>
	public static class Time
	{
		static float _time, _unscaled, _levelLoad;
		public static float time => _time;
		public static float deltaTime { get; private set; }
		/// <summary>Unscaled game time since start (not the wall clock, so runs repeat).</summary>
		public static float realtimeSinceStartup => _unscaled;
		public static float timeSinceLevelLoad => _time - _levelLoad;
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;

		internal static void Advance(float dt)
		{
			frameCount++;
			deltaTime = dt * timeScale;
			_time += deltaTime;
			_unscaled += dt;
		}
		internal static void LevelLoaded() => _levelLoad = _time;
		internal static void ResetTime()
		{
			_time = _unscaled = _levelLoad = 0;
			deltaTime = 0;
			frameCount = 0;
			timeScale = 1f;
		}
	}
}
