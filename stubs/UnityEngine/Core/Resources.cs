// Stand-in for the Unity engine (UnityEngine), written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	/// <summary>Any file loaded as text or bytes.</summary>
	public class TextAsset : Object
	{
		byte[] _bytes;
		string _text;
		public TextAsset() : this("") { }
		public TextAsset(string text) { _text = text ?? ""; _bytes = Encoding.UTF8.GetBytes(_text); }
		internal TextAsset(byte[] bytes) { _bytes = bytes; }
		public string text => _text ??= new UTF8Encoding(false).GetString(_bytes).TrimStart('\uFEFF');
		public byte[] bytes => _bytes;
		public override string ToString() => text;
	}

	/// <summary>A data asset; from Resources it is a <c>.asset</c> file holding JSON of its serialized fields.</summary>
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Cloner.NewInstance(type);
	}

	/// <summary>
	/// Reads the files beside the game under <c>Resources/</c>. Paths have no extension and match case-insensitively.
	/// TextAsset: any file. ScriptableObject: a <c>.asset</c> JSON file (a string given for an engine-object field is the
	/// Resources path to load; a string given for a type with a constructor from string uses it). Art (any other engine
	/// object type: Sprite, GameObject prefab, Material, AudioClip...) is a blank placeholder named after the file, made
	/// for any path asked with Load even when no file holds it; LoadAll lists only files. Loaded objects are cached.
	/// </summary>
	public static class Resources
	{
		static readonly Dictionary<(string, Type), Object> _cache = new Dictionary<(string, Type), Object>();
		static SortedDictionary<string, List<string>> _index;

		static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");
		static string Key(string path) => (path ?? "").Replace('\\', '/').Trim('/').ToLowerInvariant();

		static SortedDictionary<string, List<string>> Index
		{
			get
			{
				if (_index != null) return _index;
				var idx = new SortedDictionary<string, List<string>>(StringComparer.Ordinal);
				if (Directory.Exists(Root))
					foreach (var f in Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories))
					{
						if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
						var rel = Path.GetRelativePath(Root, f);
						var k = Key(Path.Combine(Path.GetDirectoryName(rel) ?? "", Path.GetFileNameWithoutExtension(rel)));
						if (!idx.TryGetValue(k, out var l)) idx[k] = l = new List<string>();
						l.Add(f);
					}
				return _index = idx;
			}
		}

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type systemTypeInstance)
		{
			var key = Key(path);
			if (_cache.TryGetValue((key, systemTypeInstance), out var cached)) return cached;
			Object r = null;
			if (Index.TryGetValue(key, out var files))
				foreach (var f in files) if ((r = FromFile(f, systemTypeInstance)) != null) break;
			if (r == null && IsArt(systemTypeInstance))
			{
				var p = path.Replace('\\', '/').TrimEnd('/');
				r = Placeholder(systemTypeInstance, p.Substring(p.LastIndexOf('/') + 1));
			}
			if (r != null) _cache[(key, systemTypeInstance)] = r;
			return r;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			var l = LoadAll(path, typeof(T));
			var r = new T[l.Length];
			for (int i = 0; i < r.Length; i++) r[i] = (T)l[i];
			return r;
		}
		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
		/// <summary>All assets of the type in the folder and its sub-folders (or in the file the path names), by path.</summary>
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var key = Key(path);
			var r = new List<Object>();
			foreach (var kv in Index)
			{
				if (!(kv.Key == key || key.Length == 0 || kv.Key.StartsWith(key + "/", StringComparison.Ordinal))) continue;
				if (!_cache.TryGetValue((kv.Key, systemTypeInstance), out var o))
				{
					foreach (var f in kv.Value) if ((o = FromFile(f, systemTypeInstance)) != null) break;
					if (o != null) _cache[(kv.Key, systemTypeInstance)] = o;
				}
				if (o != null) r.Add(o);
			}
			return r.ToArray();
		}

		/// <summary>Loaded assets stay cached (they are the same objects when loaded again), as long as the game holds them.</summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}

		internal static void ClearCache()
		{
			_cache.Clear();
			_index = null;
		}

		static bool IsArt(Type t) => typeof(Object).IsAssignableFrom(t) && t != typeof(Object) && !t.IsAbstract
			&& !typeof(TextAsset).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t);

		static Object FromFile(string file, Type type)
		{
			var name = Path.GetFileNameWithoutExtension(file);
			bool asset = file.EndsWith(".asset", StringComparison.OrdinalIgnoreCase);
			if (type.IsAssignableFrom(typeof(TextAsset)) && !(asset && type != typeof(TextAsset)))
				return new TextAsset(File.ReadAllBytes(file)) { name = name };
			if (typeof(ScriptableObject).IsAssignableFrom(type))
				return asset && !type.IsAbstract ? LoadAsset(file, type, name) : null;
			return IsArt(type) ? Placeholder(type, name) : null;
		}

		static Object LoadAsset(string file, Type type, string name)
		{
			var obj = (Object)Cloner.NewInstance(type);
			obj.name = name;
			try { JsonConvert.PopulateObject(File.ReadAllText(file), obj, Json.Settings); }
			catch (Exception e) { Debug.LogException(new Exception("Cannot read asset " + file + ": " + e.Message, e)); }
			Json.FillUnset(obj, 0);
			return obj;
		}

		/// <summary>A blank object of an engine type, outside the scene (a GameObject asset for components).</summary>
		internal static Object Placeholder(Type type, string name)
		{
			if (type == typeof(GameObject)) return new GameObject(name, false);
			if (typeof(Component).IsAssignableFrom(type))
				return new GameObject(name, false).AddComponent(type.GetCustomAttribute<PlaceholderTypeAttribute>()?.Type ?? type);
			var o = (Object)Cloner.NewInstance(type);
			o.name = name;
			return o;
		}

		/// <summary>JSON of Unity's serialized fields for <c>.asset</c> files.</summary>
		static class Json
		{
			internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
			{
				ContractResolver = new FieldsResolver(),
				ObjectCreationHandling = ObjectCreationHandling.Replace,
				MissingMemberHandling = MissingMemberHandling.Ignore,
				Converters = { new StringCtorConverter(), new ObjectRefConverter() },
			};

			sealed class FieldsResolver : DefaultContractResolver
			{
				protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
					new List<MemberInfo>(Cloner.SerializedFields(objectType));
				protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
				{
					var p = base.CreateProperty(member, memberSerialization);
					p.Readable = p.Writable = true;
					p.Ignored = false;
					return p;
				}
				protected override JsonObjectContract CreateObjectContract(Type objectType)
				{
					var c = base.CreateObjectContract(objectType);
					if (!objectType.IsAbstract && !objectType.IsInterface) c.DefaultCreator = () => Cloner.NewInstance(objectType);
					return c;
				}
			}

			sealed class StringCtorConverter : JsonConverter
			{
				public override bool CanWrite => false;
				public override bool CanConvert(Type t) => !t.IsPrimitive && !t.IsEnum && !typeof(Object).IsAssignableFrom(t) && Cloner.HasStringCtor(t);
				public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer serializer)
				{
					switch (reader.TokenType)
					{
						case JsonToken.Null: return null;
						case JsonToken.String: return Activator.CreateInstance(t, (string)reader.Value);
						case JsonToken.Integer:
						case JsonToken.Float: return Activator.CreateInstance(t, Convert.ToString(reader.Value, CultureInfo.InvariantCulture));
						default:
							var o = Cloner.NewInstance(t);
							serializer.Populate(reader, o);
							return o;
					}
				}
				public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
			}

			sealed class ObjectRefConverter : JsonConverter
			{
				public override bool CanWrite => false;
				public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t);
				public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer serializer)
				{
					if (reader.TokenType == JsonToken.String) return Load((string)reader.Value, t);
					if (reader.TokenType != JsonToken.Null) reader.Skip();
					return null;
				}
				public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
			}

			/// <summary>As after Unity's deserialization: no null strings, arrays, lists or serializable classes; unset art gets a blank placeholder.</summary>
			internal static void FillUnset(object obj, int depth)
			{
				if (obj == null || depth > 8) return;
				foreach (var f in Cloner.SerializedFields(obj.GetType()))
				{
					var t = f.FieldType;
					var v = f.GetValue(obj);
					if (v == null)
					{
						if (t == typeof(string)) v = "";
						else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
						else if (typeof(Object).IsAssignableFrom(t)) v = IsArt(t) ? Placeholder(t, f.Name) : null;
						else if (!t.IsAbstract && (t.IsSerializable || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))) v = Cloner.NewInstance(t);
						if (v == null) continue;
						f.SetValue(obj, v);
					}
					if (v is Object || v is string || t.IsPrimitive || t.IsEnum) continue;
					if (v is IList list) { foreach (var e in list) if (e != null && !(e is Object) && e.GetType().IsSerializable && !e.GetType().IsPrimitive && !(e is string)) FillUnset(e, depth + 1); }
					else if (t.IsSerializable && !t.IsValueType) FillUnset(v, depth + 1);
				}
			}
		}
	}
}
