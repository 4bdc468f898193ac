// Stand-in for the Unity engine (UnityEngine), written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Position, rotation and scale in a parent/child hierarchy. World values are the parent chain of
	/// local values (translation, rotation and scale; no shear).
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		internal Vector3 _localPosition;
		internal Quaternion _localRotation = Quaternion.identity;
		internal Vector3 _localScale = Vector3.one;

		internal Transform() { }

		public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
		public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
		public Vector3 localScale { get => _localScale; set => _localScale = value; }
		public Vector3 localEulerAngles { get => _localRotation.eulerAngles; set => _localRotation = Quaternion.Euler(value); }

		public Vector3 position
		{
			get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
			set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
			set => _localRotation = _parent == null ? value : _parent.rotation.inverse * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var v = rotation.inverse * (p - position);
			var s = lossyScale;
			return new Vector3(s.x != 0 ? v.x / s.x : 0, s.y != 0 ? v.y / s.y : 0, s.z != 0 ? v.z / s.z : 0);
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 TransformDirection(float x, float y, float z) => rotation * new Vector3(x, y, z);

		// ---- hierarchy ----
		public Transform parent { get => _parent; set => SetParent(value, true); }
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == this || (p != null && p.IsChildOf(this))) return;
			Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
			SetParentRaw(p);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				var ps = p == null ? Vector3.one : p.lossyScale;
				_localScale = new Vector3(ps.x != 0 ? scale.x / ps.x : 0, ps.y != 0 ? scale.y / ps.y : 0, ps.z != 0 ? scale.z / ps.z : 0);
			}
			EngineLoop.RefreshTree(gameObject);
		}
		internal void SetParentRaw(Transform p)
		{
			if (_parent != null) _parent._children.Remove(this);
			_parent = p;
			if (p != null) p._children.Add(this);
		}
		public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
		public int childCount => _children.Count;
		public Transform GetChild(int index)
		{
			if (index < 0 || index >= _children.Count) throw new UnityException("Transform child out of bounds");
			return _children[index];
		}
		public bool IsChildOf(Transform p)
		{
			for (var t = this; t != null; t = t._parent) if (t == p) return true;
			return false;
		}
		/// <summary>Finds a child by name, or by a path of names separated by '/'.</summary>
		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				Transform found = null;
				foreach (var c in t._children) if (c.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		[Obsolete("FindChild has been deprecated. Use Find instead (UnityUpgradable) -> Find([mscorlib] System.String)", false)]
		public Transform FindChild(string n) => Find(n);
		/// <summary>
		/// A root transform always gives 0 here, whereas Unity gives its place among the scene's
		/// root objects.
		/// </summary>
		public int GetSiblingIndex() => _parent == null ? 0 : _parent._children.IndexOf(this);
		public void SetSiblingIndex(int index)
		{
			// On a root transform this returns without effect, whereas Unity moves it among the
			// scene's root objects.
			if (_parent == null) return;
			var l = _parent._children;
			l.Remove(this);
			l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < _children.Count; i++) yield return _children[i];
		}
	}

	/// <summary>A UI transform: anchoredPosition is the local position's x/y; no layout is computed.</summary>
	public class RectTransform : Transform
	{
		internal Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f);
		/// <summary>
		/// Unlike Unity's RectTransform, this stub has no public pivot property, so game code
		/// cannot move the pivot from its centre default of (0.5, 0.5).
		/// </summary>
		internal Vector2 _pivot = new Vector2(0.5f, 0.5f), _sizeDelta = new Vector2(100, 100);

		internal RectTransform() { }

		public Vector2 anchoredPosition
		{
			get => new Vector2(_localPosition.x, _localPosition.y);
			set => _localPosition = new Vector3(value.x, value.y, _localPosition.z);
		}
		public Vector2 anchorMin { get => _anchorMin; set => _anchorMin = value; }
		public Vector2 anchorMax { get => _anchorMax; set => _anchorMax = value; }
		public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }

		Vector2 ParentSize => _parent is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);
		/// <summary>The rectangle in local space: size from the parent's size, the anchors and sizeDelta.</summary>
		public Rect rect
		{
			get
			{
				var ps = (_anchorMax.x != _anchorMin.x || _anchorMax.y != _anchorMin.y) ? ParentSize : Vector2.zero;
				var size = new Vector2(ps.x * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x, ps.y * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y);
				return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
			}
		}
	}
}
