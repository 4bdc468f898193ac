// Stand-in for the Unity engine (UnityEngine.UI), written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>value stays within 0..maxValue; lowering maxValue clamps it.</summary>
	public class Slider : Selectable
	{
		[SerializeField] private float m_MaxValue = 1f;
		[SerializeField] private float m_Value;

		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; this.value = m_Value; } }

		public float value
		{
			get { return m_Value; }
			set { m_Value = Mathf.Clamp(value, Math.Min(0f, m_MaxValue), Math.Max(0f, m_MaxValue)); }
		}
	}

	/// <summary>Text is typed by the host (its `type` command) through the text setter.</summary>
	public class InputField : Selectable
	{
		[SerializeField] private string m_Text = "";

		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}

	/// <summary>Setting value clamps it to the options and raises onValueChanged when it changes; with no options it stays.</summary>
	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] private string m_Text;
			[SerializeField] private Sprite m_Image;

			public OptionData() { }
			public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }

			public string text { get { return m_Text; } set { m_Text = value; } }
			public Sprite image { get { return m_Image; } set { m_Image = value; } }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] private List<OptionData> m_Options;
		[SerializeField] private int m_Value;
		[SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

		public List<OptionData> options { get { return m_Options ?? (m_Options = new List<OptionData>()); } set { m_Options = value; } }

		public DropdownEvent onValueChanged { get { return m_OnValueChanged ?? (m_OnValueChanged = new DropdownEvent()); } set { m_OnValueChanged = value; } }

		public int value
		{
			get { return m_Value; }
			set
			{
				if (value == m_Value || options.Count == 0) return;
				m_Value = Mathf.Clamp(value, 0, options.Count - 1);
				onValueChanged.Invoke(m_Value);
			}
		}
	}

	/// <summary>
	/// No drag or inertia is simulated. The normalized position is worked out from the content's rect,
	/// moved by its anchoredPosition, against the viewport's rect, as Unity does (0 = content's start at
	/// the view's start); on an axis with nothing hidden it keeps the last value set.
	/// </summary>
	public class ScrollRect : UIBehaviour
	{
		[SerializeField] private RectTransform m_Content;
		[SerializeField] private RectTransform m_Viewport;
		[NonSerialized] private Vector2 _fallback;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }

		private RectTransform ViewRect { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }

		public Vector2 normalizedPosition
		{
			get { return new Vector2(GetNormalized(0), GetNormalized(1)); }
			set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
		}

		public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }

		/// <summary>No inertia is simulated, so the content is never moving on its own: nothing to stop.</summary>
		public void StopMovement() { }

		private bool Sizes(int axis, out float hidden, out float contentMin, out float viewMin)
		{
			hidden = contentMin = viewMin = 0f;
			var view = ViewRect;
			if (m_Content == null || view == null) return false;
			Rect c = m_Content.rect, v = view.rect;
			hidden = axis == 0 ? c.width - v.width : c.height - v.height;
			contentMin = axis == 0 ? m_Content.anchoredPosition.x + c.xMin : m_Content.anchoredPosition.y + c.yMin;
			viewMin = axis == 0 ? v.xMin : v.yMin;
			return hidden > 0f;
		}

		private float GetNormalized(int axis)
		{
			float hidden, contentMin, viewMin;
			if (!Sizes(axis, out hidden, out contentMin, out viewMin)) return axis == 0 ? _fallback.x : _fallback.y;
			return (viewMin - contentMin) / hidden;
		}

		private void SetNormalized(float value, int axis)
		{
			float hidden, contentMin, viewMin;
			if (axis == 0) _fallback.x = value; else _fallback.y = value;
			if (!Sizes(axis, out hidden, out contentMin, out viewMin)) return;
			float offset = (viewMin - value * hidden) - contentMin;
			var pos = m_Content.anchoredPosition;
			if (axis == 0) pos.x += offset; else pos.y += offset;
			m_Content.anchoredPosition = pos;
		}
	}
}
