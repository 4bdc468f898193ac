// Stand-in for the Unity engine (UnityEngine), written from the game's calls.
namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	/// <summary>Holds its settings; nothing is drawn.</summary>
	public class Canvas : Behaviour
	{
		[SerializeField] private RenderMode m_RenderMode;
		[SerializeField] private Camera m_Camera;
		[SerializeField] private float m_ReferencePixelsPerUnit = 100f;

		public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
		public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
		public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }
	}

	/// <summary>interactable=false stops the Selectables under it; the host skips objects under a group that does not block raycasts.</summary>
	public class CanvasGroup : Behaviour
	{
		[SerializeField] private float m_Alpha = 1f;
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private bool m_BlocksRaycasts = true;

		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
	}

	/// <summary>
	/// Plain rect math: a screen point is taken as a world point (an overlay canvas is laid out in
	/// screen pixels, and a camera is taken to map its screen one to one) and brought into the rect's
	/// local space.
	/// </summary>
	public static class RectTransformUtility
	{
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
			localPoint = new Vector2(p.x, p.y);
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
		{
			return RectangleContainsScreenPoint(rect, screenPoint, null);
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 local;
			return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
		}
	}
}
