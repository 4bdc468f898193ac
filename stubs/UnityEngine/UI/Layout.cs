// Stand-in for the Unity engine (UnityEngine.UI), written from the game's calls.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	[Serializable]
	public class RectOffset
	{
		[SerializeField] private int m_Left, m_Right, m_Top, m_Bottom;

		public int left { get { return m_Left; } set { m_Left = value; } }
		public int right { get { return m_Right; } set { m_Right = value; } }
		public int top { get { return m_Top; } set { m_Top = value; } }
		public int bottom { get { return m_Bottom; } set { m_Bottom = value; } }
	}
}

namespace UnityEngine.UI
{
	// Layout components keep their settings; no layout is computed (positions and sizes are the scene's).
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] private RectOffset m_Padding = new RectOffset();

		public RectOffset padding { get { return m_Padding ?? (m_Padding = new RectOffset()); } set { m_Padding = value; } }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] private float m_Spacing;

		public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class ContentSizeFitter : UIBehaviour { }

	public class LayoutElement : UIBehaviour
	{
		[SerializeField] private float m_PreferredHeight = -1f;

		public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
	}

	public static class LayoutRebuilder
	{
		/// <summary>No layout is computed, so there is nothing to rebuild.</summary>
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}
}
