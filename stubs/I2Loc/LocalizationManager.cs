// Stand-in for I2 Localization (I2.Loc), written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace I2.Loc
{
	public delegate void OnLocalizeCallback();

	/// <summary>
	/// Languages ru, en and zh; the terms come from Resources "Terms" (a JSON object term -> English text, or
	/// term -> {"en": ..., "ru": ..., "zh": ...}). A term with no text in the current language falls back to English.
	/// </summary>
	public static class LocalizationManager
	{
		static readonly string[] Codes = { "ru", "en", "zh" };
		static Dictionary<string, JToken> _terms;
		static string _code = "en", _rememberedFor;

		public static event OnLocalizeCallback OnLocalizeEvent;

		public static List<LanguageSource> Sources { get; } = new List<LanguageSource> { new LanguageSource() };

		/// <summary>Setting a known code switches the language, remembers it and localizes everything; other codes are ignored.</summary>
		public static string CurrentLanguageCode
		{
			get { Remembered(); return _code; }
			set
			{
				Remembered();
				if (Array.IndexOf(Codes, value) < 0 || value == _code) return;
				_code = value;
				File.WriteAllText(RememberedFile, value);
				LocalizeAll(true);
			}
		}

		/// <summary>As I2 keeps the chosen language for the next start (PlayerPrefs "I2 Language"): a file in the data folder, read
		/// again when that folder changes; English when none was chosen.</summary>
		static string RememberedFile => Path.Combine(Application.persistentDataPath, "I2 Language");

		static void Remembered()
		{
			var dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? "";
			if (dir == _rememberedFor) return;
			_rememberedFor = dir;
			var f = RememberedFile;
			var code = File.Exists(f) ? File.ReadAllText(f).Trim() : null;
			_code = Array.IndexOf(Codes, code) >= 0 ? code : "en";
		}

		/// <summary>The terms file, read once.</summary>
		static Dictionary<string, JToken> Terms
		{
			get
			{
				if (_terms != null) return _terms;
				_terms = new Dictionary<string, JToken>();
				var asset = Resources.Load<TextAsset>("Terms");
				if (asset != null && !string.IsNullOrWhiteSpace(asset.text))
					foreach (var p in JObject.Parse(asset.text).Properties()) _terms[p.Name] = p.Value;
				return _terms;
			}
		}

		public static List<string> GetTermsList() => new List<string>(Terms.Keys);

		public static bool TryGetTermTranslation(string Term, out string Translation)
		{
			Translation = null;
			Remembered();
			if (string.IsNullOrEmpty(Term) || !Terms.TryGetValue(Term, out var v)) return false;
			if (v.Type == JTokenType.String) Translation = (string)v;
			else if (v.Type == JTokenType.Object)
			{
				Translation = (string)v[_code];
				if (string.IsNullOrEmpty(Translation)) Translation = (string)v["en"];
			}
			return !string.IsNullOrEmpty(Translation);
		}

		/// <summary>The term's text, or null when the term has none.</summary>
		public static string GetTermTranslation(string Term)
			=> TryGetTermTranslation(Term, out var t) ? t : null;

		/// <summary>The term's text, or the term itself when it has none.</summary>
		public static string GetTermTranslationOrNot(string Term)
			=> TryGetTermTranslation(Term, out var t) ? t : Term;

		public static void LocalizeAll(bool Force = false)
		{
			foreach (var l in UnityEngine.Object.FindObjectsOfType<Localize>()) l.OnLocalize(Force);
			OnLocalizeEvent?.Invoke();
		}
	}

	/// <summary>The source of the terms; nothing is imported here.</summary>
	public class LanguageSource
	{
		public void Import_Google(bool ForceUpdate = false) { }
	}
}
