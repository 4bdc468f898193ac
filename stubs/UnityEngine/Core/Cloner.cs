// Stand-in for the Unity engine (UnityEngine), written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Unity's serialization rules as the stand-in needs them: the serialized fields of a type (public ones and
	/// [SerializeField] private ones of the class chain (every field for the stand-ins' own types), not static/readonly/[NonSerialized], no delegates,
	/// interfaces or generic collections other than List&lt;T&gt;), and Instantiate's deep copy.
	/// </summary>
	internal static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
		static readonly HashSet<Type> _engineBases = new HashSet<Type>
		{
			typeof(object), typeof(ValueType), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour),
			typeof(ScriptableObject), typeof(Transform), typeof(RectTransform)
		};

		internal static FieldInfo[] SerializedFields(Type type)
		{
			lock (_fields)
			{
				if (_fields.TryGetValue(type, out var r)) return r;
				var l = new List<FieldInfo>();
				var chain = new List<Type>();
				for (var t = type; t != null && !_engineBases.Contains(t); t = t.BaseType) chain.Insert(0, t);
				foreach (var t in chain)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsInitOnly || f.IsNotSerialized) continue;
						// The stand-ins' own types (this assembly) keep all their state, as the engine's native objects do.
						if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null && t.Assembly != typeof(Object).Assembly) continue;
						if (!IsSerializableType(f.FieldType)) continue;
						l.Add(f);
					}
				return _fields[type] = l.ToArray();
			}
		}

		internal static bool IsSerializableType(Type t)
		{
			if (t.IsPointer || t.IsByRef || typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsInterface || t == typeof(object)) return false;
			if (t.IsGenericType && typeof(IEnumerable).IsAssignableFrom(t)) return false;
			return true;
		}

		internal static object NewInstance(Type t)
		{
			if (t.IsValueType) return Activator.CreateInstance(t);
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
		}

		/// <summary>Deep copy of a serialized value; engine objects go through <paramref name="remap"/>.</summary>
		internal static object Copy(object v, Func<Object, Object> remap, int depth = 0)
		{
			if (v == null) return null;
			if (v is Object o) return remap(o);
			var t = v.GetType();
			// Past ten levels of nesting, values are no longer copied, so the clone shares them
			// with the original, whereas Unity's serializer stops at a depth limit of ten.
			if (t.IsPrimitive || t.IsEnum || v is string || v is decimal || depth > 10) return v;
			if (t.IsArray)
			{
				var src = (Array)v;
				var a = Array.CreateInstance(t.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++) { var e = Copy(src.GetValue(i), remap, depth + 1); a.SetValue(e == Skip ? null : e, i); }
				return a;
			}
			if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var l = (IList)Activator.CreateInstance(t);
				foreach (var e in list) { var c = Copy(e, remap, depth + 1); l.Add(c == Skip ? null : c); }
				return l;
			}
			if (t.IsValueType)
			{
				if (t.Namespace == "UnityEngine") return v;
				foreach (var f in SerializedFields(t))
					if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum) { var c = Copy(f.GetValue(v), remap, depth + 1); if (c != Skip) f.SetValue(v, c); }
				return v;
			}
			if (!t.IsSerializable && t.Assembly != typeof(Object).Assembly) return HasStringCtor(t) ? v : Skip; // value-like classes are shared; others aren't serialized
			var copy = NewInstance(t);
			CopyFields(v, copy, remap, depth + 1);
			return copy;
		}

		static readonly object Skip = new object();
		internal static bool HasStringCtor(Type t) => t != typeof(string) && t.GetConstructor(new[] { typeof(string) }) != null;

		internal static void CopyFields(object src, object dst, Func<Object, Object> remap, int depth = 0)
		{
			foreach (var f in SerializedFields(src.GetType()))
			{
				var v = Copy(f.GetValue(src), remap, depth);
				if (v != Skip) f.SetValue(dst, v);
			}
		}

		internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
		{
			if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject || original is Component)
			{
				var srcGo = original as GameObject ?? ((Component)original).gameObject;
				var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
				var pairs = new List<(Component, Component)>();
				var root = CloneGo(srcGo, null, map, pairs);
				root.name = srcGo.name + "(Clone)";
				Func<Object, Object> remap = x => map.TryGetValue(x, out var y) ? y : x;
				foreach (var (s, d) in pairs)
				{
					CopyFields(s, d, remap);
					if (s is Behaviour sb) ((Behaviour)d)._enabled = sb._enabled;
				}
				var rt = root.transform;
				rt.SetParentRaw(parent);
				if (position.HasValue) { rt.position = position.Value; rt.rotation = rotation ?? Quaternion.identity; }
				else if (parent != null && worldStays) { rt.position = srcGo.transform.position; rt.rotation = srcGo.transform.rotation; }
				if (parent == null || parent.root.gameObject._inScene)
				{
					foreach (var g in map.Values) if (g is GameObject go) EngineLoop.AddToScene(go);
					EngineLoop.RefreshTree(root);
				}
				return map[original];
			}
			var clone = (Object)NewInstance(original.GetType());
			CopyFields(original, clone, x => x);
			clone.name = original.name + "(Clone)";
			return clone;
		}

		static GameObject CloneGo(GameObject s, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
		{
			var g = new GameObject(s.name, false) { tag = s.tag, layer = s.layer };
			g._activeSelf = s._activeSelf;
			map[s] = g;
			RectTransform st = (RectTransform)s.transform, gt = (RectTransform)g.transform;
			map[st] = gt;
			gt._localPosition = st._localPosition; gt._localRotation = st._localRotation; gt._localScale = st._localScale;
			gt._anchorMin = st._anchorMin; gt._anchorMax = st._anchorMax; gt._pivot = st._pivot; gt._sizeDelta = st._sizeDelta;
			gt.SetParentRaw(parent);
			foreach (var c in s._components)
			{
				if (c is Transform) continue;
				var saved = Component._ctorOwner;
				Component._ctorOwner = g;
				Component d;
				try { d = (Component)NewInstance(c.GetType()); }
				finally { Component._ctorOwner = saved; }
				d._gameObject = g;
				g._components.Add(d);
				map[c] = d;
				pairs.Add((c, d));
			}
			foreach (var ch in s.transform._children) CloneGo(ch.gameObject, gt, map, pairs);
			return g;
		}
	}
}
