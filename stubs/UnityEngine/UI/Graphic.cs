// Stand-in for the Unity engine (UnityEngine.UI), written from the game's calls.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>A UI element that would be drawn; here it only keeps its state, nothing is drawn.</summary>
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_RaycastTarget = true;
		[SerializeField] private Material m_Material;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		public virtual Material material { get { return m_Material; } set { m_Material = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		[SerializeField] private string m_Text = "";
		[SerializeField] private int m_FontSize = 14;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }

		/// <summary>
		/// An estimate, as no font is measured: a character is half the font size wide, lines wrap at the
		/// rect's width, a line is 1.15 font sizes high. Empty text has no height.
		/// </summary>
		public virtual float preferredHeight
		{
			get
			{
				if (string.IsNullOrEmpty(m_Text)) return 0f;
				var rt = rectTransform;
				float width = rt != null ? rt.rect.width : 0f, charWidth = m_FontSize * 0.5f;
				int lines = 0;
				foreach (var line in m_Text.Split('\n'))
					lines += width > charWidth ? Math.Max(1, (int)Math.Ceiling(line.Length * charWidth / width)) : 1;
				return lines * m_FontSize * 1.15f;
			}
		}
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private float m_FillAmount = 1f;
		[SerializeField] private bool m_FillClockwise = true;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
		public bool fillClockwise { get { return m_FillClockwise; } set { m_FillClockwise = value; } }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] private Texture m_Texture;

		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
	}
}
