// The start: the player's commands (touches and eyes) on the running game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// Runs one command a line: call &lt;object&gt;.&lt;Method&gt; [args], tap [x y], type &lt;object&gt; &lt;text&gt;, wait &lt;seconds&gt;,
	/// screen, quit. A command it cannot carry out is reported and the run goes on.
	/// </summary>
	public sealed class Commands
	{
		/// <summary>The object that takes the touches on the city.</summary>
		public const string TapTarget = "TapReciever";
		const int FramesAfter = 2;
		readonly TextWriter _out;
		public bool Quitted { get; private set; }

		public Commands(TextWriter output) { _out = output; }

		/// <summary>Runs frames until the splash has loaded the city (at most <paramref name="seconds"/> of game time), then one second more.</summary>
		public bool Boot(float seconds = 60f)
		{
			for (float t = 0; t < seconds && SceneManager.GetActiveScene().buildIndex == 0; t += EngineLoop.FrameTime) EngineLoop.Step();
			EngineLoop.Run(1f);
			_out.WriteLine("[Start] scene: " + SceneManager.GetActiveScene().name);
			return SceneManager.GetActiveScene().buildIndex != 0;
		}

		/// <summary>Runs one command line; false once the game has quit.</summary>
		public bool Run(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) return true;
			int sp = line.IndexOf(' ');
			string cmd = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
			try
			{
				switch (cmd)
				{
					case "call": Call(rest); break;
					case "tap": Tap(rest); break;
					case "type": Type(rest); break;
					case "wait": EngineLoop.Run(float.Parse(rest, CultureInfo.InvariantCulture)); break;
					case "screen": Screen(); break;
					case "quit": Quit(); return false;
					default: Fail("unknown command '" + cmd + "' (call, tap, type, wait, screen, quit)"); break;
				}
			}
			catch (CommandException e) { Fail(e.Message); }
			catch (Exception e) { Fail(cmd + " failed: " + ((e as TargetInvocationException)?.InnerException ?? e)); }
			return true;
		}

		void Fail(string message) => _out.WriteLine("[Cannot] " + message);

		sealed class CommandException : Exception { public CommandException(string m) : base(m) { } }

		// ---- call ----
		void Call(string rest)
		{
			var target = First(rest, out var args);
			int dot = target.LastIndexOf('.');
			if (dot <= 0) throw new CommandException("call <object>.<Method> [args]");
			var go = Find(target.Substring(0, dot));
			string name = target.Substring(dot + 1);
			var words = new List<string>();
			for (var a = args; a.Length > 0;) words.Add(First(a, out a));
			foreach (var c in go.GetComponents<MonoBehaviour>())
				for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name != name || m.IsGenericMethodDefinition || !TryArgs(m.GetParameters(), words, args, out var values)) continue;
						var bound = BoundButtons(c, name, values);
						if (bound.Count > 0 && !bound.Any(b => b.IsActive() && b.IsInteractable()))
							throw new CommandException(name + " on " + go.name + ": its button " + PathOf(bound[0].gameObject) + " is off or hidden");
						var result = m.Invoke(m.IsStatic ? null : c, values);
						if (result is IEnumerator routine) c.StartCoroutine(routine);
						if (result != null && !(result is IEnumerator)) _out.WriteLine("=> " + result);
						EngineLoop.Run(FramesAfter * EngineLoop.FrameTime);
						return;
					}
			throw new CommandException("no method " + name + " taking (" + args + ") on " + go.name);
		}

		/// <summary>The scene's buttons bound to this handler of this component (to these arguments, where the binding gives one):
		/// a call goes through as a touch on one of them would.</summary>
		static List<Button> BoundButtons(Component c, string method, object[] values)
		{
			var flags = BindingFlags.Instance | BindingFlags.NonPublic;
			bool Binds(Button button)
			{
				foreach (var call in (IEnumerable)typeof(UnityEngine.Events.UnityEventBase).GetField("m_PersistentCalls", flags).GetValue(button.onClick) ?? new object[0])
				{
					object Get(string field) => call.GetType().GetField(field).GetValue(call);
					if (Get("target") as Component == c && (string)Get("method") == method && (!(bool)Get("intArgument") || values.Length == 1 && Equals(values[0], Get("argument"))))
						return true;
				}
				var calls = (IEnumerable<Delegate>)typeof(UnityEngine.Events.UnityEventBase).GetField("_calls", flags).GetValue(button.onClick);
				return calls != null && calls.Any(d => d.Target == (object)c && d.Method.Name == method);
			}
			return UnityEngine.Object.FindObjectsOfType<GameObject>().Select(g => g.transform.root).Distinct()
				.SelectMany(r => r.GetComponentsInChildren<Button>(true)).Where(Binds).ToList();
		}

		/// <summary>The first word of a line (a "quoted" part may hold spaces, e.g. "[P] Shop".Show) and the rest.</summary>
		static string First(string s, out string rest)
		{
			s = s.Trim();
			var sb = new System.Text.StringBuilder();
			bool quoted = false;
			int i = 0;
			for (; i < s.Length && (quoted || s[i] != ' '); i++)
				if (s[i] == '"') quoted = !quoted; else sb.Append(s[i]);
			rest = s.Substring(i).Trim();
			return sb.ToString();
		}

		static bool TryArgs(ParameterInfo[] ps, List<string> list, string all, out object[] values)
		{
			// Event data is what the EventSystem would pass: a pointer at the centre of the screen.
			var words = list.ToArray();
			values = new object[ps.Length];
			var plain = ps.Where(p => !IsEvent(p)).ToArray();
			if (plain.Length == 1 && plain[0].ParameterType == typeof(string) && words.Length > 1) words = new[] { all };
			if (words.Length > plain.Length || words.Length < plain.Count(p => !p.HasDefaultValue)) return false;
			for (int i = 0, w = 0; i < ps.Length; i++)
			{
				if (IsEvent(ps[i])) values[i] = Pointer(Centre);
				else if (w < words.Length) { if (!TryConvert(words[w++], ps[i].ParameterType, out values[i])) return false; }
				else values[i] = ps[i].DefaultValue;
			}
			return true;
		}

		static bool IsEvent(ParameterInfo p) => typeof(BaseEventData).IsAssignableFrom(p.ParameterType);

		static bool TryConvert(string s, System.Type t, out object value)
		{
			value = null;
			try
			{
				if (t == typeof(string)) value = s;
				else if (t.IsEnum) value = Enum.Parse(t, s, true);
				else if (t == typeof(bool)) value = bool.Parse(s);
				else if (t.IsPrimitive) value = System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
				else if (typeof(Component).IsAssignableFrom(t)) value = Find(s).GetComponent(t) ?? throw new CommandException(s + " has no " + t.Name);
				else return false;
				return true;
			}
			catch (Exception) { return false; }
		}

		// ---- finding objects ----
		/// <summary>An active object by name (or by the end of its path, "a/b"; "name#2" the second of that name, in the order made);
		/// reports one that is missing or not on screen.</summary>
		public static GameObject Find(string name)
		{
			int n, hash = name.LastIndexOf('#');
			if (hash > 0 && int.TryParse(name.Substring(hash + 1), out n)) name = name.Substring(0, hash); else n = 1;
			var active = UnityEngine.Object.FindObjectsOfType<GameObject>();
			foreach (var go in active) if (Matches(go, name) && --n == 0) return go;
			foreach (var root in active.Where(g => g.transform.parent == null))
				foreach (var t in root.GetComponentsInChildren<Transform>(true))
					if (Matches(t.gameObject, name)) throw new CommandException(name + " is not on screen");
			throw new CommandException("no object " + name);
		}

		static bool Matches(GameObject go, string name) => name.Contains('/') ? ("/" + PathOf(go)).EndsWith("/" + name) : go.name == name;

		public static string PathOf(GameObject go)
		{
			var parts = new List<string>();
			for (var t = go.transform; t != null; t = t.parent) parts.Insert(0, t.gameObject.name);
			return string.Join("/", parts);
		}

		// ---- tap and type ----
		static Vector2 Centre => new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);

		static PointerEventData Pointer(Vector2 at) =>
			new PointerEventData(UnityEngine.Object.FindObjectOfType<EventSystem>()) { position = at, pressPosition = at };

		/// <summary>The events the EventSystem sends for a touch on the city: down, (a frame), up and click, to the receiver's handlers.</summary>
		void Tap(string rest)
		{
			var at = Centre;
			var xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (xy.Length == 2) at = new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
			var es = UnityEngine.Object.FindObjectOfType<EventSystem>();
			if (es == null || !es.isActiveAndEnabled) throw new CommandException("input is off (no enabled EventSystem)");
			var go = Find(TapTarget);
			var e = Pointer(at);
			foreach (var h in Handlers<IPointerDownHandler>(go)) Send(() => h.OnPointerDown(e));
			EngineLoop.Step();
			foreach (var h in Handlers<IPointerUpHandler>(go)) Send(() => h.OnPointerUp(e));
			foreach (var h in Handlers<IPointerClickHandler>(go)) Send(() => h.OnPointerClick(e));
			EngineLoop.Run(FramesAfter * EngineLoop.FrameTime);
		}

		/// <summary>As the EventSystem does, a handler's exception is logged and the other handlers still get the event.</summary>
		static void Send(Action handler)
		{
			try { handler(); }
			catch (Exception x) { Debug.LogException(x); }
		}

		static IEnumerable<T> Handlers<T>(GameObject go) =>
			go.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();

		void Type(string rest)
		{
			var go = Find(First(rest, out var text));
			var field = go.GetComponent<InputField>();
			if (field == null) throw new CommandException(go.name + " has no InputField");
			field.text = text;
			if (SceneBuilder.TextChanged.TryGetValue(field, out var handler)) Send(() => handler(text));
			EngineLoop.Run(FramesAfter * EngineLoop.FrameTime);
		}

		// ---- screen and quit ----
		void Screen()
		{
			foreach (var t in UnityEngine.Object.FindObjectsOfType<Text>())
				if (t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text) && !t.GetComponentsInParent<CanvasGroup>().Any(g => g.alpha <= 0f))
					_out.WriteLine(PathOf(t.gameObject) + ": " + t.text.Replace("\r", "").Replace("\n", " | "));
		}

		/// <summary>The player leaves: pause, then quit; the saves (a 1.5 s delay, then a background thread) are written before it returns.</summary>
		public void Quit()
		{
			if (Quitted) return;
			Quitted = true;
			EngineLoop.Pause(true);
			EngineLoop.Quit();
			EngineLoop.Run(2f);
			Thread.Sleep(500);
			EngineLoop.Run(0.5f);
			_out.WriteLine("[Start] quit; opened URLs: " + Application.OpenedUrls.Count + ", Application.Quit called: " + Application.QuitRequested);
		}
	}
}
