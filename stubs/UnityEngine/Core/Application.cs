// Stand-in for the Unity engine (UnityEngine), written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}

	/// <summary>
	/// The application: an Android player. persistentDataPath is the folder of the GAME_DATA_DIR setting (made if missing).
	/// OpenURL and Quit are recorded in <see cref="OpenedUrls"/> and <see cref="QuitRequested"/>.
	/// </summary>
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		/// <summary>Stand-in only: every URL the game opened.</summary>
		public static readonly List<string> OpenedUrls = new List<string>();
		/// <summary>Stand-in only: true once the game called Quit.</summary>
		public static bool QuitRequested { get; set; }

		/// <summary>
		/// Unity fixes this path per platform and app. The stub instead reads GAME_DATA_DIR, falls
		/// back to game-data in the system temp folder when that is unset or empty, and creates the
		/// folder on every read.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				var dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "game-data");
				dir = Path.GetFullPath(dir);
				Directory.CreateDirectory(dir);
				return dir;
			}
		}
		public static bool isEditor => false;
		public static bool isPlaying => true;
		/// <summary>
		/// Always Android here, whereas Unity reports the platform it is actually running on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static string version => "1.0";
		public static string identifier => "com.example.taptycoon";
		[Obsolete("bundleIdentifier is deprecated. Use identifier instead")]
		public static string bundleIdentifier => identifier;
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
		/// <summary>
		/// Settable in this stub but read-only in Unity, which takes both from the device.
		/// </summary>
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		/// <summary>
		/// Only records and prints the URL, whereas Unity opens it on the device.
		/// </summary>
		public static void OpenURL(string url)
		{
			OpenedUrls.Add(url);
			Console.WriteLine("[OpenURL] " + url);
		}
		/// <summary>
		/// Only sets QuitRequested, and unlike Unity's Quit the process keeps running.
		/// </summary>
		public static void Quit()
		{
			QuitRequested = true;
			Console.WriteLine("[Quit]");
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			var h = logMessageReceived;
			if (h == null) return;
			foreach (LogCallback cb in h.GetInvocationList())
			{
				try { cb(condition, stackTrace, type); }
				catch (Exception e) { Console.Error.WriteLine("[logMessageReceived handler failed] " + e); }
			}
		}

		internal static void ResetState()
		{
			OpenedUrls.Clear();
			QuitRequested = false;
			targetFrameRate = -1;
			internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		}
	}

	/// <summary>Writes to the console and raises Application.logMessageReceived.</summary>
	public static class Debug
	{
		static void Write(LogType type, string msg, string stack)
		{
			var prefix = type == LogType.Log ? "" : "[" + type + "] ";
			lock (typeof(Debug))
			{
				if (type == LogType.Log) Console.WriteLine(prefix + msg);
				else Console.Error.WriteLine(prefix + msg + (type == LogType.Exception && stack != null ? "\n" + stack : ""));
			}
			Application.RaiseLog(msg, stack ?? "", type);
		}
		static string Str(object m) => m == null ? "Null" : m.ToString();

		public static void Log(object message) => Write(LogType.Log, Str(message), "");
		public static void Log(object message, Object context) => Log(message);
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogFormat(Object context, string format, params object[] args) => Log(string.Format(format, args));
		public static void LogWarning(object message) => Write(LogType.Warning, Str(message), "");
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
		public static void LogError(object message) => Write(LogType.Error, Str(message), Environment.StackTrace);
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
		public static void LogErrorFormat(Object context, string format, params object[] args) => LogError(string.Format(format, args));
		public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
		public static void LogException(Exception exception, Object context) => LogException(exception);
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}

	public struct Resolution
	{
		public int width, height, refreshRate;
		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	/// <summary>A 1080x1920 phone screen.</summary>
	public static class Screen
	{
		public static int width { get; private set; } = 1080;
		public static int height { get; private set; } = 1920;
		public static float dpi => 420f;
		public static bool fullScreen { get; set; } = true;
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		public static Resolution[] resolutions => new[] { currentResolution };
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
		internal static void ResetState() { width = 1080; height = 1920; }
	}

	/// <summary>A fixed mid-range phone; deviceUniqueIdentifier is kept in the data folder.</summary>
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				// Unity reads this from the device, but the stub keeps a random id in
				// device-id.txt, so it changes when that folder is cleared or GAME_DATA_DIR
				// changes.
				var f = Path.Combine(Application.persistentDataPath, "device-id.txt");
				if (File.Exists(f)) return File.ReadAllText(f).Trim();
				var id = Guid.NewGuid().ToString("N");
				File.WriteAllText(f, id);
				return id;
			}
		}
		public static string deviceName => "Android Phone";
		public static string deviceModel => "Stand-in Phone";
		public static string processorType => "ARM64 FP ASIMD AES";
		public static int processorCount => 8;
		public static int processorFrequency => 2000;
		public static int systemMemorySize => 4096;
		public static int graphicsMemorySize => 1024;
		public static bool graphicsMultiThreaded => true;
		public static int graphicsShaderLevel => 50;
	}
}
