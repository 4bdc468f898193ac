// Stand-in for the Unity engine (UnityEngine), written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
		public bool isLoaded { get; internal set; }
	}

	/// <summary>
	/// Scenes are built in code: the start registers a builder per scene with <see cref="RegisterScene"/>. Loading a
	/// scene destroys the objects of the old one (not DontDestroyOnLoad ones), runs the builder with the life cycle held
	/// back, then runs Awake/OnEnable of the new objects (Start comes on the next frame). LoadScene called during a
	/// frame takes effect at the end of that frame, as in Unity; called between frames it loads at once.
	/// LoadSceneAsync reaches progress 0.9 on the next frame and loads on the frame after allowSceneActivation is true.
	/// </summary>
	public static class SceneManager
	{
		static readonly Dictionary<int, (string name, Action build)> _scenes = new Dictionary<int, (string, Action)>();
		static Scene _active;
		static int _pending = -1;
		static readonly List<(AsyncOperation op, int index)> _async = new List<(AsyncOperation, int)>();

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		/// <summary>Stand-in only: the code that builds a scene's objects.</summary>
		public static void RegisterScene(int buildIndex, string name, Action build) => _scenes[buildIndex] = (name, build);

		public static Scene GetActiveScene() => _active;

		public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
		public static void LoadScene(string sceneName) => LoadScene(IndexOf(sceneName), LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadScene(IndexOf(sceneName), mode);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
		{
			if (!_scenes.ContainsKey(sceneBuildIndex))
			{
				Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been registered.");
				return;
			}
			if (EngineLoop._inFrame) _pending = sceneBuildIndex;
			else Load(sceneBuildIndex);
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(IndexOf(sceneName), LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			if (!_scenes.ContainsKey(sceneBuildIndex))
			{
				Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been registered.");
				return null;
			}
			_async.Add((op, sceneBuildIndex));
			return op;
		}

		static int IndexOf(string name)
		{
			foreach (var kv in _scenes) if (kv.Value.name == name) return kv.Key;
			return -1;
		}

		static void Load(int index)
		{
			var (name, build) = _scenes[index];
			EngineLoop.UnloadScene();
			_active = new Scene { name = name, buildIndex = index, isLoaded = true };
			EngineLoop._suspend++;
			try { build?.Invoke(); }
			catch (Exception e) { Debug.LogException(e); }
			finally { EngineLoop._suspend--; }
			Time.LevelLoaded();
			EngineLoop.ActivateAll();
			sceneLoaded?.Invoke(_active, LoadSceneMode.Single);
		}

		// Each frame (after LateUpdate): async loads advance; one whose activation is allowed loads at the frame's end.
		internal static void UpdateAsync()
		{
			foreach (var (op, index) in _async.ToArray())
			{
				if (op._progress < 0.9f) op._progress = 0.9f;
				else if (op.allowSceneActivation && _pending < 0)
				{
					_async.Remove((op, index));
					_pending = index;
					_pendingOp = op;
				}
			}
		}
		static AsyncOperation _pendingOp;

		internal static void DoPendingLoad()
		{
			if (_pending < 0) return;
			int i = _pending;
			var op = _pendingOp;
			_pending = -1; _pendingOp = null;
			Load(i);
			op?.Complete();
		}

		internal static void ResetState()
		{
			_active = default;
			_pending = -1;
			_pendingOp = null;
			_async.Clear();
		}
	}
}
